/*
 * Runs one dynamic configuration page. It builds groups and controls from a ConfigXmlPage into the
 * locked DynControls registry, and it sends all device reads and writes, one at a time, through a
 * queue of IIoTask objects whose head is the running task. LoadValues, SaveValues and
 * index-control changes add tasks to the queue; AddIoTask starts the head, TaskStateChanged runs
 * the post-load or post-save scripts when that task finishes, and TryRunNext starts the next one.
 * Links between controls, such as index controls and cm: manager references, are gathered in
 * m_controlsReferences and applied by ResolveControlReferences. Activate must build and unfreeze
 * the page before loading, and PrepareToRemove sets m_shutdown before teardown.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using Ixdalin.VideoSDK.Device;
using Ixdalin.StoreManagerUI;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using System.ComponentModel;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Linq;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Components.Telemetry;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.BaseComponents;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.Logging;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Logic behind all dynamic pages.
    /// Containts all logic which is connected to GUI operation
    /// </summary>
    /// 
    public class LogicDynTabPage : IAttributes
    {
        /// <summary>
        /// ConfigMaganer knows what we need currently
        /// </summary>
        protected ConfigXmlPage m_configXmlPage;

        /// <summary>
        /// Reports m_shutdown, which PrepareToRemove sets before cleanup starts, so callers can
        /// tell that the page is being torn down.
        /// </summary>
        public bool IsDisposing { get { return m_shutdown; } }

        /// <summary>
        /// The base class always reports Unknown; the property is virtual so subclasses can return
        /// their own type.
        /// </summary>
        public virtual ConfigType ConfigType
        {
            get { return ConfigType.Unknown; }
        }

        protected bool m_replace = false;
        /// <summary>
        /// Set only by SetPageInited at the end of CreatePage or RecreatePage. Until then Activate
        /// builds the page, Deactivate does nothing and the index-control handlers ignore events.
        /// </summary>
        protected bool m_initialized = false;
        /// <summary>
        /// PrepareToRemove sets this before Cleanup runs. Task callbacks, Freeze, the script
        /// runners and the IO feedback methods check it and return early, and HandleNextTask
        /// cancels tasks instead of starting them while it is set.
        /// </summary>
        internal bool m_shutdown = false; //this is set at last when page is removed.

        /// <summary>
        /// Guards the save-result handling in TaskStateChanged and the whole PrepareToRemove
        /// teardown, so the two cannot interleave. It is a different object from the locks used by
        /// DynControls and m_ioTasks.
        /// </summary>
        protected object m_lock = new object();

        /// <summary>
        /// One-shot callbacks that run when State leaves Saving or Loading in TaskStateChanged, and
        /// are then cleared. SaveValues replaces m_afterSave, while LoadValues chains a new
        /// afterLoad after any pending one.
        /// </summary>
        protected Action<LogicDynTabPage> m_afterSave = null, m_afterLoad = null;

        /// <summary>
        /// Read and replaced under lock(this), as SessionID and SetNewSessionID do.
        /// </summary>
        internal uint m_sessionID; // number that defines session. Tasks will be canceled when change.
        /// <summary>
        /// Set by CheckChangedValues when PageContainsUnsavedChanges returns false; the next
        /// Freeze(true) clears the live video cache once and resets the flag.
        /// </summary>
        private bool m_invalidateCache = false;

        /// <summary>
        /// Node attribute that keeps a control out of audit records when it is set to false in any
        /// letter case; see IncludeControlInAudit.
        /// </summary>
        public static readonly string AuditAttribute = "audit";
        /// <summary>
        /// Error items of the last finished load or save task. A non-null list makes LastState
        /// Error, and null makes it Loaded.
        /// </summary>
        public List<string> IoErrors;

        /// <summary>
        /// Used by Activate before the first CreatePage; see Activate for how its result decides
        /// whether the page is built.
        /// </summary>
        protected Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util.PagePreLoader m_preLoader = new Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util.PagePreLoader();

        //association between <CID,controlName> and list of groups/controls
        protected Dictionary<ReferenceInfo, List<Reference>> m_controlsReferences =
                                            new Dictionary<ReferenceInfo, List<Reference>>();

        /// <summary>
        /// Set by ValueChanged when auto-save is on: the tick count of the last change and a delay
        /// in milliseconds chosen by control type. Both are set to -1 when the change must not be
        /// auto-saved.
        /// </summary>
        protected long m_lastValueChangedTicks;
        protected int m_lastValueChangedSaveDelay;


        /// <summary>
        /// Attribute assignments queued by AddAttribute; ResolveControlReferences applies them all
        /// and empties the list.
        /// </summary>
        protected List<AddReferenceHelper> m_controlAttributes = new List<AddReferenceHelper>();

        /// <summary>
        /// Maps an absolute CID that had no control to the page-level CID of the control manager
        /// created for it in CheckCreteGlobalCM; GetControlByCID falls back to this map.
        /// </summary>
        protected Dictionary<string,string> m_globalCmMap = new Dictionary<string, string>();
        /// <summary>
        /// Starts true, so nothing loads until Activate calls Freeze(false). CreateLoadTask,
        /// LoadValueByCID and IndexControlIndexChanged do nothing while it is set.
        /// </summary>
        protected bool m_freeze = true; // Indicates page is not activated when led status are downloading
        /// <summary>
        /// FIFO of IO tasks. The head is the running task and stays queued until TryRunNext
        /// dequeues it on Finished, so State and the IO feedback methods read it with TryPeek.
        /// Changes to the queue contents are made under lock(m_ioTasks).
        /// </summary>
        protected ConcurrentQueue<IIoTask> m_ioTasks = new ConcurrentQueue<IIoTask>();

        protected IDynTabControl m_iDynTabControl;

        /// <summary>
        /// Page-wide target from the target attribute. FinishControlInit uses it as the last
        /// fallback for controls whose own target and group target are Unknown.
        /// </summary>
        protected Britetec.VidosLite.ConfigManager.Controls.TargetMode m_targetMode = Controls.TargetMode.Unknown;

        /// <summary>
        /// Control events recorded by IndexControlIndexChanged and ButtonChanged for later audit.
        /// LoadValues clears them and OnAuditEvent(IDynControl) consumes them; all access is under
        /// lock(m_events).
        /// </summary>
        private List<ControlEvent> m_events = new List<ControlEvent>();

        /// <summary>
        /// Default minimum width; a minwidth attribute replaces it only when the value parses as an
        /// int.
        /// </summary>
        protected int PageMinWidth = 400;

        /// <summary>
        /// State reported when no task is queued. It becomes Loaded or Error when a load or save
        /// finishes, and Idle through Freeze and CreatePage.
        /// </summary>
        protected PageState LastState = PageState.Idle;

        /// <summary>
        /// Set by SetAlwaysDisabled and read through AlwaysDisabled.
        /// </summary>
        internal bool m_alwaysDisabled = false;

        private string m_name = "";
        private string m_text = "";

        /// <summary>
        /// Get all controls in the page. Thread safe access. 
        /// Allows only readonly use. 
        /// If write access is needed put the enumeration into lock statement.
        /// </summary>
        internal DynControlsList DynControls = new DynControlsList();

        /// <summary>
        /// Registry of all page controls and groups, keyed by absolute CID, so adding a control
        /// with an existing CID replaces the earlier one. Every member locks on the list itself.
        /// Enumeration goes through ThreadSafeEnumerator, which iterates a snapshot copy and holds
        /// the lock until the enumerator is disposed.
        /// </summary>
        internal class DynControlsList : IEnumerable<IDynControl>
        {
            private Dictionary<string, IDynControl> m_controls = new Dictionary<string, IDynControl>();

            public void Add(IDynControl dynControl)
            {
                string absCID = dynControl.Info.AbsoluteCID;
                lock (this)
                {
                    m_controls[absCID] = dynControl;
                }
            }

            /// <summary>
            /// Returns a new list copy, so callers may change or keep it without affecting the
            /// registry.
            /// </summary>
            public List<IDynControl> Controls
            {
                get
                {
                    List<IDynControl> result = new List<IDynControl>();
                    lock (this)
                    {
                        result = new List<IDynControl>(m_controls.Values);
                    }
                    return result;
                }
            }

            /// <summary>
            /// Returns null both when the CID is unknown and when the control stored under it is
            /// not a group.
            /// </summary>
            public IDynControlGroup GetControlGroup(string absoluteGroupCID)
            {
                IDynControl result = null;
                lock (this)
                {
                    m_controls.TryGetValue(absoluteGroupCID, out result);
                }
                return result as IDynControlGroup;
            }

            public bool Contains(string absoluteCID)
            {
                lock (this)
                {
                    return m_controls.ContainsKey(absoluteCID);
                }
            }

            public IDynControl GetByAbsoluteCID(string absoluteCID)
            {
                IDynControl result = null;
                lock (this)
                {
                    m_controls.TryGetValue(absoluteCID, out result);
                }
                return result;
            }

            /// <summary>
            /// Linear scan matching the relative control ID and the control class name rather than
            /// the absolute CID. With several matches, the result is whichever the dictionary
            /// yields first.
            /// </summary>
            public IDynControl Get(string cid, string control)
            {
                lock (this)
                {
                    foreach (KeyValuePair<string, IDynControl> item in m_controls)
                    {
                        if (item.Value.Info.ControlID == cid && item.Value.ClassInfo.Name == control)
                        {
                            return item.Value;
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// Looks the control up by the given key, then removes the entry under that control's
            /// own AbsoluteCID. An unknown key does nothing.
            /// </summary>
            public void Remove(string cid)
            {
                lock (this)
                {
                    IDynControl result = null;
                    if (m_controls.TryGetValue(cid, out result) && result != null)
                    {
                        m_controls.Remove(result.Info.AbsoluteCID);
                    }
                }
            }

            /// <summary>
            /// A foreach over DynControls holds the list lock for the whole loop, because
            /// ThreadSafeEnumerator takes it in its constructor and releases it in Dispose, and
            /// foreach disposes the enumerator even when the body throws. Monitor locks are
            /// reentrant, so Add or Remove inside the loop on the same thread does not deadlock,
            /// but other threads block until the loop ends.
            /// </summary>
            public IEnumerator<IDynControl> GetEnumerator()
            {
                return new ThreadSafeEnumerator<IDynControl>(this.Controls.GetEnumerator(), this);
            }
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() 
            { 
                return new ThreadSafeEnumerator<IDynControl>(this.Controls.GetEnumerator(), this); 
            }

            public void Clear()
            {
                lock (this)
                {
                    m_controls.Clear();
                }
            }

            /// <summary>
            /// Locks on given object during the enumeration.
            /// </summary>
            private class ThreadSafeEnumerator<T> : IEnumerator<T>
            {
                private readonly IEnumerator<T> m_enumerator;
                private readonly object m_lock;

                /// <summary>
                /// Monitor.Enter here pairs with Monitor.Exit in Dispose. An enumerator that is
                /// obtained but never disposed leaves the list locked for other threads.
                /// </summary>
                public ThreadSafeEnumerator(IEnumerator<T> enumerator, object @lock)
                {
                    m_enumerator = enumerator;
                    m_lock = @lock;
                    Monitor.Enter(m_lock);
                }

                public T Current
                {
                    get { return m_enumerator.Current; }
                }

                object System.Collections.IEnumerator.Current
                {
                    get { return Current; }
                }

                public void Dispose()
                {
                    Monitor.Exit(m_lock);
                }

                public bool MoveNext()
                {
                    return m_enumerator.MoveNext();
                }

                public void Reset()
                {
                    m_enumerator.Reset();
                }
            }
        }
        /// <summary>
        /// Prepare DynTabPage from ConfigXmlPage description
        /// </summary>
        /// <param name="configXmlPage"></param>
        public LogicDynTabPage(IDynTabControl dynTabControl, ConfigXmlPage configXmlPage)
        {
            // Resets the static Index on FormsDynGroupBoxControl each time a page is constructed.
            FormsDynGroupBoxControl.Index = 0;
            m_iDynTabControl = dynTabControl;
            m_configXmlPage = configXmlPage;

            // Takes a fresh session number; SetNewSessionID replaces it later.
            m_sessionID = RcppUtil.GetSessionID();

            Name = m_configXmlPage.Name;
            // Applied before any control exists, so a readonly attribute in the page definition
            // finds no controls to change at this point.
            SetAttributes(configXmlPage.Attributes);
        }

        public void SetAttributes(Attributes attributes)
        {
            if (attributes != null)
            {
                foreach (KeyValuePair<string, string> pair in attributes)
                {
                    SetAttribute(pair.Key, pair.Value);
                }
            }
        }

        /// <summary>
        /// Handles enabled, target, minwidth and readonly, and ignores other keys. For enabled and
        /// readonly only the text true in any letter case counts as true, so a value such as 1
        /// disables the page.
        /// </summary>
        public virtual void SetAttribute(string key, string val)
        {
            switch (key)
            {
                case "enabled":
                    bool enabled = val.ToLower() == bool.TrueString.ToLower();
                    SetAlwaysDisabled(!enabled);
                    break;

                case "target":
                    // Values other than videoinput or device leave m_targetMode unchanged.
                    if (val.Equals("videoinput", StringComparison.InvariantCultureIgnoreCase))
                    {
                        m_targetMode = TargetMode.VideoInputs;
                    }
                    if (val.Equals("device", StringComparison.InvariantCultureIgnoreCase))
                    {
                        m_targetMode = TargetMode.Devices;
                    }
                    break;
                case "minwidth":
                    int minWidth;
                    // An unparsable width keeps the current PageMinWidth, 400 unless changed.
                    if (int.TryParse(val, out minWidth))
                    {
                        PageMinWidth = minWidth;
                    }
                    break;
                case "readonly":
                    bool isReadOnly = val.ToLower() == bool.TrueString.ToLower();
                    // Applies only to controls that already exist; controls created later keep
                    // their own setting.
                    foreach (IDynControl control in DynControls)
                    {
                        control.ReadOnly = isReadOnly;
                    }
                    break;
            }
        }

        /// <summary>
        /// The first activation builds the page. m_preLoader receives Activate itself as a
        /// callback; when LoadMissingValues returns true this call ends without building, and the
        /// page is built on a call where it returns false. Every activation then unfreezes and
        /// loads. The unfreeze must come first, because CreateLoadTask returns null while m_freeze
        /// is set.
        /// </summary>
        public virtual void Activate()
        {
            if (!m_initialized)
            {
                if (m_preLoader.LoadMissingValues(this, Activate))
                {
                    return;
                }
                CreatePage();
            }

            Freeze(false);
            LoadValues();
        }

        /// <summary>
        /// Does nothing for a page that was never built. Otherwise it freezes the controls and
        /// cancels every queued task, including the running head.
        /// </summary>
        public virtual void Deactivate()
        {
            if (!m_initialized)
            {
                return;
            }

            Freeze(true);
            RemoveIoTaks();
        }

        /// <summary>
        /// Drains the queue under its lock and detaches TaskStateChanged before Cancel, so the
        /// cancellation does not run the page's finish handling. The tasks are not disposed here.
        /// </summary>
        internal void RemoveIoTaks()
        {
            IIoTask task = null;

            lock (m_ioTasks)
            {
                while (m_ioTasks.TryDequeue(out task))
                {
                    task.TaskStateChanged -= TaskStateChanged;
                    task.Cancel();
                }
            }
        }

        /// <summary>
        /// Same matching as the target case of SetAttribute, but it reads a node's attributes and
        /// returns the mode instead of storing it. A missing or unknown value gives Unknown.
        /// </summary>
        private TargetMode GetTargetMode(Attributes attributes)
        {
            if (attributes.ContainsKey("target"))
            {
                if (attributes["target"].Equals("videoinput", StringComparison.InvariantCultureIgnoreCase))
                {
                    return TargetMode.VideoInputs;
                }

                if (attributes["target"].Equals("device", StringComparison.InvariantCultureIgnoreCase))
                {
                    return TargetMode.Devices;
                }
            }
            return TargetMode.Unknown;
        }

        /// <summary>
        /// Checks a snapshot taken with ToArray, so it needs no queue lock; the answer can be stale
        /// by the time it is used.
        /// </summary>
        public bool ContainsTaskType(TaskType type)
        {
            IIoTask[] tasks = m_ioTasks.ToArray();
            foreach (IIoTask item in tasks)
            {
                if (item.TaskType == type)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Called on every state change but acts only when Finished is set. It dequeues the head,
        /// disposes the task that reported, and starts the next one. A finish on an empty queue is
        /// only logged.
        /// </summary>
        private void TryRunNext(TaskState state, IIoTask task)
        {
            lock (m_ioTasks)
            {
                if (state.HasFlag(TaskState.Finished))
                {
                    IIoTask currentTask;
                    if (m_ioTasks.TryDequeue(out currentTask))
                    {
                        task.Dispose();
                        HandleNextTask();
                    }
                    else
                    {
                        PerformanceDebugLogger.Log("DynTabPage.TaskStateChanged: No tasks in queue",
                                PerformanceDebugLogger.PerformanceLoggerSource.Other);
                    }
                }
            }
        }

        /// <summary>
        /// Starts the head task without dequeuing it, so the task stays visible to State and the IO
        /// feedback methods until TryRunNext removes it. The handler is attached here rather than
        /// on enqueue, so only the started task reports. With an empty queue it returns; if TryPeek
        /// fails after the count check, it throws.
        /// </summary>
        private void HandleNextTask()
        {
            if (m_ioTasks.Count == 0)
            {
                return;
            }
            lock (m_ioTasks)
            {
                IIoTask nextTask;
                // During shutdown the queued tasks are drained and cancelled instead of started;
                // TaskStateChanged returns at once while m_shutdown is set.
                if (m_shutdown)
                {
                    IIoTask currentTask;
                    while (m_ioTasks.TryDequeue(out currentTask))
                    {
                        currentTask.TaskStateChanged += TaskStateChanged;
                        currentTask.Cancel();
                    }
                    return;
                }
                if (m_ioTasks.TryPeek(out nextTask))
                {
                    nextTask.TaskStateChanged += TaskStateChanged;
                    nextTask.StartTimeoutProtection();
                    nextTask.StartTask();
                }
                else
                {
                    throw new Exception("Can not peek task from queue");
                }
            }
        }

        /// <summary>
        /// Completion handler for the head task. On Finished for a load or save, it re-enables the
        /// tab control, runs the OnPostLoad or OnPostSave scripts with status Ok or Error, and
        /// records IoErrors and LastState. It then applies save follow-ups and calls OnPageLoaded.
        /// TryRunNext moves the queue on, and the state captured beforehand decides which one-shot
        /// callback runs. Example: for a lone save task, prevState is Saving; after the dequeue the
        /// queue is empty, State falls back to LastState, and m_afterSave fires once.
        /// </summary>
        protected virtual void TaskStateChanged(IIoTask task, TaskState state)
        {
            // task is disposed in TryRunNext(state, task);
            if (m_shutdown)
            {
                return;
            }

            // Captured before TryRunNext changes the queue head, so the check at the end sees the
            // page leave Saving or Loading.
            PageState prevState = State;
            if (CmLog.Active.HasFlag(LoggingCategory.DynLayout))
            {
                if (state.HasFlag(TaskState.Finished) || state.HasFlag(TaskState.Canceled))
                {
                    string absCID = ConfigXmlPage != null ? ConfigXmlPage.AbsoluteCID : string.Empty;
                    CmLog.Log(LoggingCategory.DynLayout, task.TaskInfo + string.Format("Task state: {0}", state));
                }
            }

            bool isLoadTask = task.TaskType == TaskType.LoadValues;
            bool isSaveTask = task.TaskType == TaskType.SaveValues;
            // A Canceled flag overrides OperationSuccess, so a cancelled task never counts as
            // successful.
            bool isOperationSuccess = state.HasFlag(TaskState.OperationSuccess) && !state.HasFlag(TaskState.Canceled);

            if (state.HasFlag(TaskState.Finished))
            {
                if (isLoadTask | isSaveTask)
                {
                    m_iDynTabControl.Enabled = true;

                    IEnumerable<IDynControl> controls = task.Controls;
                    // Groups to notify are the task's own group controls plus the parent group of
                    // each control, without duplicates.
                    List<IDynControlGroup> groups = 
                        controls.Where(c => c is IDynControlGroup).Select(c => c as IDynControlGroup).ToList();

                    groups.AddRange(controls.Select(c => c.ParentControl as IDynControlGroup).Where(g => g != null));
                    groups = groups.Distinct().ToList();

                    var method = (task.TaskType == TaskType.LoadValues) ? Methods.OnPostLoad : Methods.OnPostSave;
                    // Error if any task control, or any child of those groups, is in
                    // ControlState.Error; otherwise Ok.
                    var status = groups.Any(x => x.ChildControls.Any(xc => xc.State == ControlState.Error)) || 
                           controls.Any(x => x.State == ControlState.Error) ? ConfigXmlLibBase.Status.Error : ConfigXmlLibBase.Status.Ok;

                    // if task is canceled, onpostsave is called in configmanager's shutdown method
                    if (isSaveTask && state.HasFlag(TaskState.Canceled))
                    {
                        status = ConfigXmlLibBase.Status.Error;
                    }

                    try
                    {
                        // execute page csSrc
                        ExecConfigXmlLibMethodInGroups(groups, method, new object[] { status });

                        // execute groupbox csSrc
                        if (isSaveTask)
                        {
                            // For saves, the remaining page groups also get OnPostSave with the
                            // same status, so every group script sees the end of a save.
                            ExecConfigXmlLibMethodInGroups(ControlGroups.Where(x => !groups.Contains(x)), method, new object[] { status });
                        }
                    }
                    catch (Exception)
                    {
                        //handled elsewhere
                    }

                    try
                    {
                        // execute control csSrc
                        if (isLoadTask | isOperationSuccess)
                        {
                            // Control scripts run for every finished load, but for a save only
                            // when it succeeded.
                            ExecConfigXmlLibMethodInControls(controls, method, new object[] { status });
                        }
                    }
                    catch (Exception)
                    {
                        //handled elsewhere
                    }

                    IoErrors = task.GetErrorItems();
                    // Stored in LastState so that State reports this result once the queue is
                    // empty.
                    LastState = (IoErrors != null) ? PageState.Error : PageState.Loaded;
                }

                if (task.TaskType == TaskType.SaveValues)
                {
                    // Held while the save result is applied, so PrepareToRemove, which takes the
                    // same lock, cannot tear the page down in between.
                    lock (m_lock)
                    {
                        SaveIoTask savetask = task as SaveIoTask;

                        if(state.HasFlag(TaskState.Canceled))
                        {
                            isOperationSuccess = false;
                        }

                        if (isOperationSuccess)
                        {
                            // On success, the saved controls are audited and the save button is
                            // disabled. Devices are reset when any saved control needed it, and a
                            // reload is queued unless the page sets reload to false.
                            OnAuditEventControlsSaved(savetask.Controls);
                            ButtonSetEnabled = false;

                            if (savetask.NeedReset)
                            {
                                DeviceTools.ResetDevices(IResourceView, 0);
                            }
                            if (savetask.ReloadAfterSave && m_configXmlPage.Attributes.Get("reload", true))
                            {
                                // LoadValues enqueues behind the save task, which is still the
                                // queue head, so the reload starts only after TryRunNext dequeues
                                // the save.
                                LoadValues();
                            }
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(savetask.ErrorMessage))
                            {
                                // A failed save always carries a message; a default text is used
                                // when the task set none.
                                savetask.ErrorMessage = tr("Unable to save some of the values to selected devices");
                            }

                            // For each failing control that is an IControlManager, every changed
                            // control of the task takes that manager's status through SetStatus
                            // with true. With several failing managers, the last one processed
                            // sets the final status.
                            foreach (var rwControl in task.Controls.Where(c => c.ReadWriteError && c is IControlManager))
                            {
                                foreach (var revertControl in task.Controls.Where(c => c.IsValueChanged))
                                {
                                    revertControl.SetStatus(rwControl.Status, true);
                                }
                            }
                        }

                        if (DynTabControl?.IConfigView is IConfigView configView)
                        {
                            // Reports the end of the save to the config view, passing the task's
                            // error message, which holds the default text on failure when the task
                            // had none.
                            configView.SendPageValuesSaved(this, true, savetask.ErrorMessage);
                        }
                    }
                }

                if (isLoadTask)
                {
                    OnPageLoaded(isOperationSuccess);
                    if (CmLog.Active.HasFlag(LoggingCategory.DynLayout))
                    {
                        CmLog.Log(LoggingCategory.DynLayout, "LogicDynTabPage.TaskStateChanged() " + state.ToString());
                    }
                }
            }
            // Runs for every state change, not only Finished; TryRunNext itself ignores changes
            // without Finished.
            TryRunNext(state, task);

            // Callbacks are cleared after one call, so each SaveValues or LoadValues request is
            // notified at most once.
            if (State != prevState)
            {
                if (prevState == PageState.Saving)
                {
                    m_afterSave?.Invoke(this);
                    m_afterSave = null;
                }
                if (prevState == PageState.Loading)
                {
                    m_afterLoad?.Invoke(this);
                    m_afterLoad = null;
                }
            }
        }

        /// <summary>
        /// Write-only. Enabling is ignored while the queue head is a save-type task; disabling
        /// always passes through when a tab control is present.
        /// </summary>
        public bool ButtonSetEnabled
        {
            set
            {
                if (value && State == PageState.Saving)
                {
                    // disable revert button when saving
                    return;
                }
               
                if (m_iDynTabControl != null)
                {
                    m_iDynTabControl.SaveButtonEnabled(value);
                }
            }
        }

        /// <summary>
        /// add Tasks to queue if not exists
        /// </summary>
        /// <param name="task"></param>
        /// <param name="removeOthers"></param>
        protected void AddIoTask(IIoTask task, bool removeOthers = false)
        {
            // Wraps a single task for the list overload.
            AddIoTask(new List<IIoTask>() { task }, removeOthers);
        }

        /// <summary>
        /// Enqueues tasks and starts the head if the queue was empty. With removeOthers, every
        /// queued task, including the running head, is detached, cancelled and disposed, and the
        /// new tasks start at once. A task is skipped when an equal task in the queue is still
        /// Inited. Example: while a load is running, adding a save with removeOthers false only
        /// enqueues it, and it starts when TryRunNext finishes the load.
        /// </summary>
        private void AddIoTask(List<IIoTask> tasks, bool removeOthers = false)
        {
            lock (m_ioTasks)
            {
                bool inited = m_ioTasks.Count == 0;

                if (!inited & removeOthers)
                {
                    inited = true;
                    IIoTask k;
                    while (m_ioTasks.TryDequeue(out k))
                    {
                        k.TaskStateChanged -= TaskStateChanged;
                        k.Cancel();
                        k.Dispose();
                    }
                }

                // The snapshot is taken after any clearing, so with removeOthers no duplicate can
                // be found.
                IIoTask[] ks = m_ioTasks.ToArray();
                foreach (var task in tasks)
                {
                    bool exists = false;
                    if (ks.Contains(task))
                    {
                        foreach (var k in ks)
                        {
                            if (k.Equals(task) && k.State.HasFlag(TaskState.Inited))
                            {
                                exists = true;
                                break;
                            }
                        }
                    }

                    if (!exists)
                    {
                        m_ioTasks.Enqueue(task);
                    }
                }

                if (inited)
                {
                    // The queue lock is already held here; Monitor is reentrant, so the lock
                    // inside HandleNextTask does not block.
                    HandleNextTask();
                }
            }
        }

        protected enum Create { Allowed, NotAllowed }

        /// <summary>
        /// Checks if control can be created for dyntab page
        /// </summary>
        /// <param name="element">element to create</param>
        protected Create CheckIfCanCreateControl(ConfigXmlNode element, IDynControl parentContol)
        {
            // Two checks in order: the node's control attribute must name a registered control
            // type, then DynLayoutTools.Permitted must allow it for the current devices and
            // resource view.
            bool Defined = CheckIfControlIsDefined(element.Attributes);
            if (!Defined)
            {
                return Create.NotAllowed;
            }

            bool permitted = DynLayoutTools.Permitted(element.Attributes, DevicesArrayList, IResourceView,
                DynLayoutTools.PermmitedLevels.Other, parentContol);

            if (permitted)
            {
                return Create.Allowed;
            }
            return Create.NotAllowed;
        }

        /// <summary>
        /// False for a missing or empty control attribute, or for a name not in
        /// DynControlCollection.Control.
        /// </summary>
        protected bool CheckIfControlIsDefined(Attributes attributes)
        {
            String ctrlName = "";
            attributes.TryGetValue("control", out ctrlName);

            if (string.IsNullOrEmpty(ctrlName))
            {
                return false;
            }

            if (!DynControlCollection.Control.ContainsKey(ctrlName))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Completes a created control: connects value events for non-index controls, resolves its
        /// target mode, wires index controls to the page, and registers the control in DynControls
        /// when create is Allowed. dragDropEnabled is passed by reference but not changed here.
        /// </summary>
        protected void FinishControlInit(ConfigXmlNode element, IDynControl idcElement, IDynControlGroup groupBox, 
            ref bool dragDropEnabled, Create create)
        {
            #region Connect Events
            if (!idcElement.IsIndexControl)
            {
                ConnectEvents(idcElement);
            }
            #endregion

            // A control with both Info and an index control is always Devices; otherwise the
            // node's target attribute decides.
            TargetMode tmode = (idcElement.Info != null && idcElement.IndexCtrl != null) ? 
                TargetMode.Devices : GetTargetMode(element.Attributes);

            // A mode already set on the control wins. Otherwise the order is the value above, then
            // the parent group's mode, then the page's; if all are Unknown it stays Unknown.
            if (idcElement.TargetMode == TargetMode.Unknown)
            {
                if (tmode != TargetMode.Unknown) idcElement.TargetMode = tmode;
                else if (groupBox != null && groupBox.TargetMode != TargetMode.Unknown) idcElement.TargetMode = groupBox.TargetMode;
                else if (m_targetMode != TargetMode.Unknown) idcElement.TargetMode = m_targetMode;
            }

            if (idcElement.IsIndexControl)
            {
                IDynIndexControl idic = idcElement as IDynIndexControl;
                if (!idcElement.IsCmSlave)
                {
                    // create reference between group and mastercontrol
                    bool groupnumselect = true;
                    // groupnumselect defaults to true, but Boolean.TryParse sets it to false for
                    // text it cannot parse, so groupnumselect=yes turns the group reference off.
                    if (element.Attributes.ContainsKey("groupnumselect"))
                    {
                        Boolean.TryParse(element.Attributes["groupnumselect"], out groupnumselect);
                    }
                    if (groupnumselect)
                    {
                        AddReferenceForGroup(groupBox, idcElement.Info.ControlID);
                    }
                }
                // Unlinking first leaves exactly one subscription of each handler below, even when
                // FinishControlInit runs again for the same control.
                UnLinkIndexControl(idic);
                idic.valueChanged += IndexControlValueChanged;
                idic.indexValueChanged += IndexControlIndexChanged;
                if (!DynControls.Contains(idic))
                {
                    DynControls.Add(idic);
                }
                // Applies the current index right away. IndexControlIndexChanged returns while the
                // page is uninitialized or frozen, so during the first CreatePage this has no
                // effect, and Activate's load covers those controls.
                IndexControlIndexChanged(idic, ValueChangedAction.Changed, new System.ComponentModel.CancelEventArgs());
            }

            if (create == Create.Allowed)
            {
                DynControls.Add(idcElement);
            }
        }

        internal void LinkIndexControl(IDynIndexControl indexControl, ValueChangedAction action)
        {
        }

        internal void UnLinkIndexControl(IDynIndexControl indexControl)
        {
            indexControl.valueChanged -= IndexControlValueChanged;
            indexControl.indexValueChanged -= IndexControlIndexChanged;
        }

        /// <summary>
        /// Counts leaf controls under a group recursively; nested groups add their own leaves but
        /// not themselves. Example: a group with two controls and a subgroup holding three gives 5.
        /// A control that is not a group gives 0.
        /// </summary>
        protected int ChildCount(IDynControl paretControl)
        {
            int result = 0;
            IDynControlGroup group = paretControl as IDynControlGroup;
            if (group == null)
            {
                return result;
            }
            if (paretControl != null)
            {
                foreach (var control in group.ChildControls)
                {
                    IDynControlGroup childGroup = control as IDynControlGroup;
                    if (childGroup == null)
                    {
                        result++;
                    }
                    else
                    {
                        result += ChildCount(childGroup);
                    }
                }
            }
            return result;
        }

        protected virtual void CreateControls(IDynControlGroup idcGroupBox, ConfigXmlNode group)
        {

        }

        /// <summary>
        /// Removes the created control for a configuration node. A group node deregisters the
        /// group's references, disposes its direct children and hides it. Any other node is
        /// deregistered, taken out of DynControls, detached from its table layout or parent group,
        /// then hidden and frozen but not disposed. Nothing happens when existingControl differs
        /// from the registered control.
        /// </summary>
        public void RemoveControl(ConfigXmlNode element, IDynControl existingControl = null)
        {
            if (element is ConfigXmlGroup)
            {
                IDynControlGroup groupBox = ControlGroup(element.AbsoluteCID);

                if (existingControl != null && existingControl != groupBox)
                {
                    // another control has been created in a chained this.createLayout call
                    return;
                }

                if (groupBox != null)
                {
                    DeregisterControl(groupBox);
                    RemoveGroup(groupBox, element as ConfigXmlGroup);
                    groupBox.Visible = false;
                }
                return;
            }
            IDynControl dynControl = DynControls.GetByAbsoluteCID(element.AbsoluteCID);

            if (existingControl != null && dynControl != existingControl)
            {
                // another control has been created in a chained this.createLayout call
                return;
            }

            if (dynControl != null)
            {
                // dereg
                DeregisterControl(dynControl);
                DynControls.Remove(element.AbsoluteCID);

                // detach from parent
                IDynControlGroup parentGroup = dynControl.ParentControl as IDynControlGroup;
                if (dynControl.Info.TableLayoutPanel != null)
                {
                    dynControl.Info.TableLayoutPanel.RemoveControl(dynControl);
                }
                else if (parentGroup != null)
                {
                    parentGroup.RemoveControl(dynControl);
                }
                // free resources
                if (dynControl.Control != null)
                {
                    dynControl.Visible = false;
                    dynControl.Freeze(true);
                }
            }
        }

        public virtual IDynControl CreateControl(ConfigXmlNode element, IDynControlGroup groupBox, 
            ref bool dragDropEnabled, bool createChildControls = false)
        {
            return null;
        }

        /// <summary>
        /// Unlinks the group's index control, then freezes, disconnects, disposes and unregisters
        /// each direct child before removing the group's own entry. Children of nested groups are
        /// not visited here.
        /// </summary>
        private void RemoveGroup(IDynControlGroup dynGroupBox, ConfigXmlNode group)
        {
            if (dynGroupBox.IndexCtrl != null)
            {
                UnLinkIndexControl(dynGroupBox.IndexCtrl);
            }

            List<IDynControl> dyncontrols = DynControlsForGroup(group.AbsoluteCID);
            foreach (IDynControl item in dyncontrols)
            {
                item.Freeze(true);
                DisconnectEvents(item);
                item.Dispose();
                DynControls.Remove(item.Info.AbsoluteCID);
            }
            RemoveGroup(group.AbsoluteCID);
        }

        /// <summary>
        /// A null or empty CID returns all page controls, and an unknown group returns an empty
        /// list; otherwise the result is a copy of the group's direct children.
        /// </summary>
        internal List<IDynControl> DynControlsForGroup(string absoluteGroupCID)
        {
            if (string.IsNullOrEmpty(absoluteGroupCID))
            {
                return DynControls.Controls;
            }
            List<IDynControl> result = new List<IDynControl>();
            IDynControlGroup ctrlGroup = ControlGroup(absoluteGroupCID);
            if (ctrlGroup != null)
            {
                result = new List<IDynControl>(ctrlGroup.ChildControls);
            }
            return result;
        }

        protected IDynControlGroup ControlGroup(string absoluteGroupCID)
        {
            return DynControls.GetControlGroup(absoluteGroupCID);
        }

        /// <summary>
        /// All registered groups, in the reverse of the snapshot order from DynControls.Controls.
        /// </summary>
        internal List<IDynControlGroup> ControlGroups
        {
            get
            {
                List<IDynControlGroup> result = DynControls.Controls.Where(dynControl => dynControl is IDynControlGroup)
                                                          .Select(dynControl => dynControl as IDynControlGroup).ToList();
                if (result != null && result.Count > 0)
                {
                    result.Reverse();
                }
                return result;
            }
        }

        /// <summary>
        /// The groups that are FormsDynGroupBox instances, in ControlGroups order.
        /// </summary>
        public List<FormsDynGroupBox> TopLevelControlGroups
        {
            get
            {
                return ControlGroups.Where(dynControl => dynControl is FormsDynGroupBox)
                                    .Select(dynControl => dynControl as FormsDynGroupBox).ToList();
            }
        }

        /// <summary>
        /// Brings one group in line with its node. If the group is permitted but not visible, an
        /// existing visible group is hidden and its entry removed, and null is returned. If it is
        /// not permitted, an existing group is fully removed and null is returned. Otherwise an
        /// existing group is kept, or rebuilt when deep is set, and a missing group is created; its
        /// visibility is then reapplied. A non-null result counts as a changed group in
        /// RecreatePage.
        /// </summary>
        private IDynControlGroup HandleGroupRecreate(IDynControlGroup dynGroupBox, ConfigXmlNode group, Action<IDynControlGroup> afterGroupCreated = null, bool deep = false)
        {
            IDynControlGroup groupBox = null;

            if(DynLayoutTools.Permitted(group.Attributes, DevicesArrayList, IResourceView, DynLayoutTools.PermmitedLevels.Other) &&
                        !DynLayoutTools.Visible(group.Attributes, DevicesArrayList, IResourceView))
            {
                if (dynGroupBox != null && dynGroupBox.Visible)
                {
                    dynGroupBox.Visible = false;
                    RemoveGroup(group.AbsoluteCID, true);
                }
                return groupBox;
            }

            if (!DynLayoutTools.Permitted(group.Attributes, DevicesArrayList, IResourceView, DynLayoutTools.PermmitedLevels.Other))
            {
                if (dynGroupBox != null)
                {
                    RemoveGroup(dynGroupBox, group);
                }
                return groupBox;
            }

            if (dynGroupBox != null)
            {
                groupBox = dynGroupBox;
                // check if need to reset all gui controls values
                bool resetRequired = false;
                // A group holding a snapshotview or profilecombobox control is not rebuilt even
                // with deep set; only its visibility and the callback are refreshed.
                var influencingControlCids = new []{ "snapshotview", "profilecombobox" };
                foreach (var childNode in group.ConfigXmlChildNodes)
                {
                    if (childNode.TryGetAttribute("control", out var ctrl) && influencingControlCids.Contains(ctrl))
                    {
                        resetRequired = true;
                        break;
                    }
                }

                if (deep && !resetRequired)
                {
                    RemoveGroup(group.AbsoluteCID, true);
                    groupBox = CreateGroup(group, true);
                }

                // Visibility is recomputed with the device list on each recreation.
                groupBox.Visible = DynLayoutTools.Visible(group.Attributes, DevicesArrayList, IResourceView);
                afterGroupCreated?.Invoke(groupBox);
            }
            else
            {
                groupBox = CreateGroup(group, true);
                // CreateGroup returns null for a node with no children and no scripts, so
                // visibility is set only on a real group.
                if (groupBox != null)
                    groupBox.Visible = DynLayoutTools.Visible(group.Attributes, DevicesArrayList, IResourceView);
            }
            return groupBox;
        }

        /// <summary>
        /// Reconciles the built page with the current page definition. Groups in the definition go
        /// through HandleGroupRecreate, and top-level groups no longer in the definition are
        /// handled again with their stored node. References are then resolved. Values reload only
        /// when reload is set and at least one group came back non-null, and the page is marked
        /// initialized.
        /// </summary>
        public virtual void RecreatePage(Action<IDynControlGroup> afterGroupCreated = null, bool reload = false, bool deep = false)
        {
            List<IDynControlGroup> changedGroups = new List<IDynControlGroup>();
            List<string> groupCids = new List<string>();

            foreach (ConfigXmlGroup group in m_configXmlPage.ConfigXmlGroups)
            {
                groupCids.Add(group.AbsoluteCID);
                IDynControlGroup groupBox = HandleGroupRecreate(ControlGroup(group.AbsoluteCID), group, afterGroupCreated, deep);
                if (groupBox != null)
                {
                    changedGroups.Add(groupBox);
                }
            }

            List<FormsDynGroupBox> topLevelGroups = new List<FormsDynGroupBox>(TopLevelControlGroups);
            topLevelGroups.Reverse(); // remove order bug when nested on each other

            foreach (var topLevelGroup in topLevelGroups)
            {
                if (!groupCids.Contains(topLevelGroup.Info.AbsoluteCID))
                {//dynamicky vymazane groupboxy
                    HandleGroupRecreate(topLevelGroup, topLevelGroup.Info.ConfigXmlNode, afterGroupCreated, deep);
                }
            }
            FinishGroupCreation();
            ResolveControlReferences();
            UpdateLayoutAfterCreation(true);

            if (changedGroups.Count > 0 && reload)
            {
                LoadValues();
            }

            SetPageInited();
        }

        /// <summary>
        /// Create page content from DynTable and DynControl definitions
        /// </summary>
        public virtual void CreatePage()
        {
            // Builds every permitted group with its controls, applies deferred references and
            // marks the page initialized. Values load only after Activate unfreezes the page.
            LastState = PageState.Idle;
            PerformanceDebugLogger.Log("CreatePage()", PerformanceDebugLogger.PerformanceLoggerSource.Other);

            foreach (var group in m_configXmlPage.ConfigXmlGroups)
            {
                if (DynLayoutTools.Permitted(group.Attributes, DevicesArrayList, IResourceView, DynLayoutTools.PermmitedLevels.Other))
                {
                    IDynControlGroup idynControl = CreateGroup(group, true);
                }
            }
            PerformanceDebugLogger.Log("FinishGroupCreation()", PerformanceDebugLogger.PerformanceLoggerSource.Other);
            FinishGroupCreation();
            PerformanceDebugLogger.Log("ResolveControlReferences()", PerformanceDebugLogger.PerformanceLoggerSource.Other);
            ResolveControlReferences();
            // UpdateLayoutAfterCreation(true) runs FinishGroupCreation and
            // ResolveControlReferences again. By then the queued attributes have been applied and
            // cleared, so the second pass only registers references again.
            UpdateLayoutAfterCreation(true);
            SetPageInited();
        }

        public virtual void SuspendDrawing()
        {
            
        }

        public virtual void ResumeDrawing()
        {
            
        }
        
        /// <summary>
        /// With groupCreated false, only ResolveControlReferences runs.
        /// </summary>
        protected void UpdateLayoutAfterCreation(bool groupCreated)
        {
            if (groupCreated)
            {
                FinishGroupCreation();
            }
            ResolveControlReferences();
        }

        /// <summary>
        /// The base version creates nothing and sets canAdd false; subclasses create the real group
        /// control.
        /// </summary>
        protected virtual IDynControlGroup CreateGroupDynControl(ConfigXmlNode groupXML, out bool canAdd)
        {
            canAdd = false;
            return null;
        }

        /// <summary>
        /// Create groupbox. 
        /// Returns null if group has no attributes or has no children. 
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        public virtual IDynControlGroup CreateGroup(ConfigXmlNode group, bool withControls)
        {
            // A node with neither child nodes nor script sources yields null. Otherwise the group
            // is registered in DynControls only when canAdd is true, but the value from
            // CreateGroupDynControl is returned either way.
            if (group.ConfigXmlChildNodes.Count == 0)
            {
                if (group.ConfigXmlCsSrc == null || group.ConfigXmlCsSrc.Count == 0)
                {
                    return null;
                }
            }

            bool canAdd = false;
            IDynControlGroup idcGroupBox = CreateGroupDynControl(group, out canAdd);


            if (canAdd)
            {
                // Initial visibility from the resource view; HandleGroupRecreate later sets it
                // again using the device list.
                idcGroupBox.Visible = DynLayoutTools.Visible(group.Attributes, IResourceView);

                DynControls.Add(idcGroupBox);

                if (withControls)
                {
                    CreateControls(idcGroupBox, group);
                }
            }
            return idcGroupBox;
        }

        protected virtual void FinishGroupCreation()
        {
         
        }
        
        /// <summary>
        /// Removes only the group's own entry from DynControls; its children, references and
        /// visibility are left as they are.
        /// </summary>
        public void RemoveGroup(string absoluteGroupCID, bool hide = false)
        {
            IDynControl dynGroup = GetControlByCID(absoluteGroupCID);
            DynControls.Remove(absoluteGroupCID);
        }

        protected void CheckpageAccess()
        {
            // Acts only when a LockAll bit is set. The VCA page group follows LockVCA, pages whose
            // ID starts with Image/PrivacyMask follow LockPrivacyMasks, and any other page follows
            // LockOthers, but only when at least one target device is selected.
            if ((Settings.Settings.Restrictions & Settings.Settings.RestrictionFlags.LockAll) != 0)
            {
                if (m_configXmlPage.PageGroup == "VCA")
                {
                    if (Settings.Settings.Restrictions.HasFlag(Settings.Settings.RestrictionFlags.LockVCA))
                    {
                        SetAlwaysDisabled(true, true);
                    }
                }
                else if (m_configXmlPage.ID.StartsWith("Image/PrivacyMask"))
                {
                    if (Settings.Settings.Restrictions.HasFlag(Settings.Settings.RestrictionFlags.LockPrivacyMasks))
                    {
                        SetAlwaysDisabled(true, true);
                    }
                }
                else if (IResourceView.Targets.Devices.Count() > 0 &&
                    Settings.Settings.Restrictions.HasFlag(Settings.Settings.RestrictionFlags.LockOthers))
                {
                    SetAlwaysDisabled(true, true);
                }
            }
        }

        /// <summary>
        /// CM slave controls get no ValueChanged handler, so their edits neither enable saving nor
        /// set the auto-save timing here. Buttons also record a ButtonChanged event. Index controls
        /// are wired separately in FinishControlInit.
        /// </summary>
        protected void ConnectEvents(IDynControl iDynControl)
        {
            if (!iDynControl.IsCmSlave)
            {
                iDynControl.valueChanged += ValueChanged;
            }

            if (iDynControl is IDynButton)
            {
                iDynControl.valueChanged += ButtonChanged;
            }
        }

        /// <summary>
        /// Detaches the value handlers from every control and unlinks the index control of every
        /// group. Removing a C# event handler that was never attached has no effect, so both
        /// handlers are removed unconditionally.
        /// </summary>
        protected void DisconnectEvents()
        {
            foreach (IDynControl iDynControl in DynControls)
            {
                DisconnectEvents(iDynControl);
            }
            foreach (IDynControlGroup dynGroup in ControlGroups)
            {
                if (dynGroup.IndexCtrl != null)
                {
                    UnLinkIndexControl(dynGroup.IndexCtrl);
                }
            }
        }

        protected void DisconnectEvents(IDynControl iDynControl)
        {
            iDynControl.valueChanged -= ValueChanged;
            iDynControl.valueChanged -= ButtonChanged;
        }

        protected void SetInfoMessage(string header, string message, InfoMessageIcon icon)
        {
            InfoMessageItem item = new InfoMessageItem(header, message, icon);
            DynTabControl.IConfigView.SetInfoMessage(item);
        }

        public void ClearValuesChanged()
        {
            foreach (IDynControl iDynControl in DynControls)
            {
                // Controls with an empty ID keep their changed flag.
                if (iDynControl.Info.ID != "")
                {
                    iDynControl.IsValueChanged = false;
                }
            }
        }

        #region Get Values

        /// <summary>
        /// Controls whose index control is at -1 are left out of the task; leaf controls among them
        /// are marked InvalidNumDesc, groups are not.
        /// </summary>
        private void AddControlsToTask(IEnumerable<IDynControl> dynControls, LoadIoTask task)
        {
            // filter out already disabled controls
            foreach (IDynControl iDynControl in dynControls)
            {
                IDynControlGroup group = iDynControl as IDynControlGroup;

                // do not load controls with index -1(users may set -1 for idcDevPropGenericIndex to opt out of some operation(e.g. set preset))
                if (iDynControl.IndexCtrl == null || iDynControl.IndexCtrl.IdIndex != -1)
                {
                    task.AddControl(iDynControl);
                }
                else if (group == null)// do not set GroupNumDesc status on group
                {
                    iDynControl.SetStatus(StatusInfo.InvalidNumDesc);
                }
            }
        }

        /// <summary>
        /// Expands controls into the set a load must read: visible controls, with each CM slave
        /// replaced by the manager named in its cm: ID, plus managers named in a control's cm:
        /// attribute references, then the children of each group, recursively. The outer call
        /// creates the list and removes duplicates at the end; recursive calls share it. resolveCM
        /// false skips slaves and managers. Example: a visible slave S of manager M and a group G
        /// with children A and B give M, G, A, B.
        /// </summary>
        private List<IDynControl> ResolveRecursivly(IEnumerable<IDynControl> dynControls, List<IDynControl> result = null, bool resolveCM = true)
        {
            bool filter = result == null;
            if (result == null)
            {
                result = new List<IDynControl>();
            }

            if (dynControls == null || dynControls.Count() == 0)
            {
                return result;
            }

            foreach (var ctrl in dynControls.Where(c => c.Visible))
            {
                if (ctrl.IsCmSlave)
                {
                    if (resolveCM && TryGetCmAbsoluteCID(ctrl.Info.ID, ctrl, out string absCid))
                    {
                        IDynControl dynControl = GetControlByCID(absCid);
                        if (dynControl != null)
                        {
                            result.Add(dynControl);
                        }
                    }
                }
                else
                {
                    result.Add(ctrl);
                }

                if (resolveCM)
                {
                    foreach (var reference in m_controlsReferences.Where(kvp => kvp.Key.ReferenceType == ReferenceType.Attribute))
                    {
                        foreach (var r in reference.Value.Where(cref => cref.Control == ctrl))
                        {
                            if (TryGetCmAbsoluteCID(r.Value, ctrl, out string absCid))
                            {
                                IDynControl dynControl = GetControlByCID(absCid);
                                if (dynControl != null)
                                {
                                    result.Add(dynControl);
                                }
                            }
                        }
                    }
                }
            }

            foreach (IDynControlGroup childGroup in dynControls.Where(c => c is IDynControlGroup).Cast<IDynControlGroup>())
            {
                ResolveRecursivly(childGroup.ChildControls, result, resolveCM);
            }

            if (filter)
            {
                result = result.Distinct().ToList();
            }

            return result;
        }

        private LoadIoTask CreateLoadTask(List<IDynControl> dynControls)
        {
            // Returns null while frozen or for an empty list. The given list is cleared after its
            // controls are added, so callers must not reuse it. The task is marked Inited only
            // after all controls are in it.
            if (m_freeze || dynControls.Count() == 0)
            {
                return null;
            }

            //add all controls into ioTask 
            LoadIoTask task = new LoadIoTask(this, LoadIoTask.TaskMode.TopLevel);
            AddControlsToTask(dynControls, task);

            // let it know, that all controls are in it
            task.SetTaskState(TaskState.Inited);
            dynControls.Clear();
            return task;
        }

        /// <summary>
        /// Reloads every control of the page. Calls from another thread are posted again through
        /// Sync, and recorded control events are cleared first. afterLoad is chained after any
        /// pending callback. When no task is created, LastState becomes Loaded and the callbacks
        /// run at once; a task with no controls is still queued, and any other task waits behind
        /// the running one.
        /// </summary>
        public void LoadValues(Action<LogicDynTabPage> afterLoad = null)
        {
            if (Sync.InvokeRequired)
            {
                Sync.BeginInvoke(new Action<Action<LogicDynTabPage>>(LoadValues), new object[] { afterLoad });
                return;
            }

            lock (m_events)
            {
                m_events.Clear();
            }

            bool emptyTask = false;
            LoadIoTask task = CreateLoadTask(ResolveRecursivly(DynControls, resolveCM: true));
            if(task == null || task.ControlsCount == 0)
            {
                emptyTask = true;
            }

            if (afterLoad != null)
            {
                if (m_afterLoad == null)
                {
                    m_afterLoad = afterLoad;
                }
                else
                {
                    var backup = m_afterLoad;
                    m_afterLoad = (p) => { 
                        backup?.Invoke(this); 
                        afterLoad?.Invoke(this); 
                    };
                }
            }

            if (task != null)
            {
                AddIoTask(task, removeOthers: false);
            }
            else if(emptyTask)
            {
                LastState = PageState.Loaded;
                m_afterLoad?.Invoke(this);
                m_afterLoad = null;
            }
        }

        public virtual void SetLoadingAnimation(bool active)
        {

        }
        #endregion

        #region Set Values
        /// <summary>
        /// Queues a save of all changed controls and cancels every other queued task, including a
        /// running load. continueWith replaces any earlier pending save callback rather than
        /// chaining to it. The save button stays disabled until TaskStateChanged handles the
        /// result, unless the task already reports Canceled.
        /// </summary>
        public void SaveValues(Action<LogicDynTabPage> continueWith = null)
        {
            m_afterSave = continueWith;

            var task = new SaveIoTask(this, NeedReset());

            // find out what has changed and add to task
            AddChangedControlsToTask(task);

            AddIoTask(task, removeOthers: true);

            if (!task.State.HasFlag(TaskState.Canceled))
            {
                // wait for async write-save feedback
                ButtonSetEnabled = false;
            }
        }

        internal virtual bool RestartOfDevicesRequired()
        {
            return true;
        }

        /// <summary>
        /// Controls with a read/write error are left out even when changed.
        /// </summary>
        internal void AddChangedControlsToTask(SaveIoTask task)
        {
            foreach (var control in DynControls)
            {
                if (control.IsValueChanged && !control.ReadWriteError)
                {
                    task.AddControl(control);
                }
            }
        }

        #endregion

        /// <summary>
        /// Locks on the page object, the same lock under which SessionID reads the value.
        /// </summary>
        public void SetNewSessionID()
        {
            lock (this)
            {
                m_sessionID = RcppUtil.GetSessionID();
            }
        }

        /// <summary>
        /// Sets the freeze flag and makes LastState Idle even during shutdown, but touches the
        /// controls only when the page is not shutting down. Freezing after CheckChangedValues set
        /// m_invalidateCache also clears the live video cache once.
        /// </summary>
        public void Freeze(bool on)
        {
            m_freeze = on;
            LastState = PageState.Idle;

            if (m_shutdown)
            {
                return;
            }
            foreach (IDynControl iDynControl in DynControls)
            {
                iDynControl.Freeze(on);
            }

            if (on && m_invalidateCache)
            {
                m_invalidateCache = false;
                LiveVideoCache.Instnace.ClearCache();
            }
        }

        /// <summary>
        /// Teardown order matters. m_shutdown is set first, so task callbacks and IO feedback that
        /// arrive during cleanup return early. Cleanup cancels tasks and deregisters references
        /// while the controls still exist, and DisposeControls then disposes the controls and
        /// empties the registry. All of it runs under m_lock, which keeps it apart from the save
        /// handling in TaskStateChanged.
        /// </summary>
        public virtual void PrepareToRemove(IDynTabControl tabControl)
        {
            lock (m_lock)
            {
                m_shutdown = true;
                Cleanup();
                DisconnectEvents();
                DisposeControls();
            }
        }

        protected virtual void Cleanup()
        {
            // A null control deregisters every attribute reference from its control manager.
            DeregisterControl(null);

            if (m_ioTasks != null)
            {
                lock (m_ioTasks)
                {
                    IIoTask task;
                    while (m_ioTasks.TryDequeue(out task))
                    {
                        task.TaskStateChanged -= TaskStateChanged;
                        task.Cancel();
                        task.Dispose();
                    }
                }
            }

            // During PrepareToRemove, controls are disposed here and again in DisposeControls.
            foreach (IDynControl ctrl in DynControls)
            {
                ctrl.Dispose();
            }
        }

        protected void DisposeControls()
        {
            foreach (IDynControl iDynControl in DynControls)
            {
                DisconnectEvents(iDynControl);
                if (iDynControl.IsIndexControl)
                {
                    UnLinkIndexControl(iDynControl as IDynIndexControl);
                }
                iDynControl.Dispose();
            }
            DynControls.Clear();
        }

        /// <summary>
        /// Sets Protected status only on controls whose DisableCondition includes Protected while
        /// the resource view is protected, and clears it on all other controls.
        /// </summary>
        public virtual void CheckDisableCondition()
        {
            if(m_shutdown)
            {
                return;
            }
            DisableConditionEnum condition = 0;

            if (IResourceView.Protected)
            {
                condition |= DisableConditionEnum.Protected;
            }

            foreach (IDynControl idc in DynControls)
            {
                if (((((int)condition) & (int)idc.DisableCondition)
                        & ((int)DisableConditionEnum.Protected)) != 0)
                {
                    idc.SetStatus(StatusInfo.Protected);
                }
                else
                {
                    idc.ClearStatus(StatusInfo.Protected);
                }
            }
        }

        protected virtual bool PageContainsUnsavedChanges(string Text, string Warn)
        {
            return true;
        }

        /// <summary>
        /// True when a save task is queued, or when any background-saving control is still in the
        /// Saving state.
        /// </summary>
        public bool HasWriteTask()
        {
            bool result = false;
            if (m_ioTasks != null)
            {
                lock( m_ioTasks)
                {
                    IIoTask[] tasks = m_ioTasks.ToArray();
                    foreach (var task in tasks)
                    {
                        if (task.TaskType == TaskType.SaveValues)
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }

            foreach (IDynControl control in DynControls)
            {
                if (control.Info.Flags.HasFlag(ControlFlags.BackgroundSaving) && control.State == ControlState.Saving)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Only controls implementing IDynControlDeselecting are notified.
        /// </summary>
        public void OnDeselecting()
        {
            // on deselecting - stop everything time dependant(e.g. disconnect from audiotraffic)
            foreach (IDynControlDeselecting dynC in DynControls?.Select(c => c as IDynControlDeselecting).Where(c => c != null))
            {
                dynC.OnDeselecting();
            }
        }

        /// <summary>
        /// Returns false when a changed value is invalid, without asking. With changed values or a
        /// pending write, it returns the answer of PageContainsUnsavedChanges, or true when askUser
        /// is false; with nothing pending it returns false. A false answer marks the live video
        /// cache for clearing on the next freeze.
        /// </summary>
        public bool CheckChangedValues(bool askUser = true)
        {
            bool revert = false;
            string errorMessage;

            if (!ValuesValid(out errorMessage))
            {
                return false;
            }

            bool checkTask = HasWriteTask();
            if (ValuesChanged() || checkTask)
            {
                if (askUser)
                {
                    // errorMessage is empty here, since ValuesValid has just succeeded.
                    revert = PageContainsUnsavedChanges(this.Text, errorMessage);
                    if (!revert)
                    {
                        m_invalidateCache = true;
                    }
                }
                else
                {
                    revert = true;
                }
            }
            return revert;
        }

        /// <summary>
        /// Changed controls with a read/write error do not count, matching
        /// AddChangedControlsToTask.
        /// </summary>
        internal bool ValuesChanged()
        {
            foreach (IDynControl iDynControl in DynControls)
            {
                if (iDynControl.IsValueChanged && !iDynControl.ReadWriteError)
                {
                    return true;
                }
            }
            return false;
        }

        protected virtual DialogResult WarningInSettings(string text)
        {
            return DialogResult.OK;
        }

        protected virtual void ErrorInSettings(string errorMessage)
        {
            // show error
        }

        /// <summary>
        /// Validates only changed controls that hold a single value. The message starts with a
        /// translated Cannot save header and a blank line, with each further error on its own line.
        /// Any error is shown through ErrorInSettings and gives false; on the Load Balancing page
        /// the limit check follows. errorMessage is empty on success.
        /// </summary>
        public bool ValuesValid(out string errorMessage)
        {
            errorMessage = string.Empty;
            var ErrorText = new StringBuilder();
            bool groupError = false;

            foreach (IDynControl iDynControl in DynControls)
            {
                if (!iDynControl.MultipleValue && iDynControl.IsValueChanged && !iDynControl.IsValidData())
                {
                    if (ErrorText.Length > 0)
                    {
                        ErrorText.Append("\n");
                    }
                    else
                    {
                        ErrorText.Append(tr("Cannot save") + "\n\n");
                    }
                    iDynControl.AppendErrorStatusMessage(ErrorText, tr("in group"));
                    groupError = true;
                }
            }

            errorMessage = ErrorText.ToString();

            if (errorMessage.Length > 0)
            {
                ErrorInSettings(errorMessage);
                return false;
            }

            if (groupError)
            {
                return false;
            }
            //Check Load Balancing
            if (this.Name == "Load Balancing" && !LoadBalancingValid() )
            {
                errorMessage = StorageResourceView.LoadBalancingErrorMessage;
                ErrorInSettings(StorageResourceView.LoadBalancingErrorMessage);
                return false;
            }

            errorMessage = string.Empty;
            return true;
        }

        /// <summary>
        /// Checks that the performance and connection soft limits
        /// do not exceed the corresponding hard limits.
        /// </summary>
        /// <returns></returns>
        protected bool LoadBalancingValid()
        {
            // Missing controls or unparsable text count as 0. Example: a performance soft limit of
            // 120 against a hard limit of 100 fails. A missing hard limit reads as 0, so any
            // positive soft limit then fails.
            IDynControl dc = null;
            string SoftLimitPerformance = "";
            dc = GetControlByCID(m_configXmlPage.AbsoluteCID + "/SoftLimit/PerformanceSoftlimit");
            if (dc != null)
            {
                SoftLimitPerformance = dc.ValueString;
            }
            int SoftLimitPerformanceval = GetInt(SoftLimitPerformance);

            string SoftLimitConnection = "";
            dc = GetControlByCID(m_configXmlPage.AbsoluteCID + "/SoftLimit/ConnectionsSoftlimit");
            if (dc != null)
            {
                SoftLimitConnection = dc.ValueString;
            }
            int SoftLimitConnectionVal = GetInt(SoftLimitConnection);

            string HardLimitPerformance = "";
            dc = GetControlByCID(m_configXmlPage.AbsoluteCID + "/HardLimit/PerformanceHardLimit");
            if (dc != null)
            {
                HardLimitPerformance = dc.ValueString;
            }
            int HardLimitPerformanceVal = GetInt(HardLimitPerformance);

            string HardLimitConnection = "";
            dc = GetControlByCID(m_configXmlPage.AbsoluteCID + "/HardLimit/ConnectionsHardLimit");
            if (dc != null)
            {
                HardLimitConnection = dc.ValueString;
            }
            int HardLimitConnectionVal = GetInt(HardLimitConnection);


            if (SoftLimitPerformanceval > HardLimitPerformanceVal ||
                SoftLimitConnectionVal > HardLimitConnectionVal)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Empty text, and text that Convert.ToInt32 rejects, such as abc or a number beyond the
        /// int range, both give 0.
        /// </summary>
        protected int GetInt(string val)
        {
            if (val.Length == 0)
            {
                return 0;
            }
            int result = 0;
            try
            {
                result = Convert.ToInt32(val);
            }
            catch (Exception)
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// True if any changed control needs a device reset; SaveValues passes this to the save
        /// task.
        /// </summary>
        internal bool NeedReset()
        {
            foreach (var control in DynControls)
            {
                if (control.IsValueChanged && control.NeedReset)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the DynTabPage translation context; the second overload takes the context
        /// explicitly.
        /// </summary>
        public static string tr(string text)
        {
            return Britetec.Translator.Translate("DynTabPage", text);
        }

        public static string tr(string context, string text)
        {
            return Britetec.Translator.Translate(context, text);
        }
        #region Utilities
        /// <summary>
        /// Unknown CIDs are skipped, so the result can be shorter than the input.
        /// </summary>
        protected List<IDynControl> GetControlByCID(string[] cids)
        {
            List<IDynControl> result = new List<IDynControl>();
            IDynControl dyncontrol;
            foreach (var cid in cids)
            {
                dyncontrol = GetControlByCID(cid);
                if (dyncontrol != null)
                {
                    result.Add(dyncontrol);
                }
            }
            return result;
        }
        public IDynControl GetControlByCID(string cid)
        {
            return GetControlByCID(cid, false);
        }

        /// <summary>
        /// Looks up the CID directly, then through m_globalCmMap, so a CID redirected to a
        /// page-level control manager still resolves.
        /// </summary>
        protected virtual IDynControl GetControlByCID(string cid, bool resolved = false)
        {
            var ctrlByCid = DynControls.GetByAbsoluteCID(cid);
            if (ctrlByCid == null && m_globalCmMap.TryGetValue(cid, out string absoluteCid))
            {
                ctrlByCid = DynControls.GetByAbsoluteCID(absoluteCid);
            }

            return ctrlByCid;
        }

        protected int GetInt(Attributes attributes, string key)
        {
            return GetInt(attributes, key, 0);
        }

        /// <summary>
        /// A missing key, or a value that does not convert, returns devVal.
        /// </summary>
        protected int GetInt(Attributes attributes, string key, int devVal)
        {
            try
            {
                String val = "";
                if (!attributes.TryGetValue(key, out val))
                {
                    return devVal;
                }
                return Convert.ToInt32(val);
            }
            catch
            {
            }
            return devVal;
        }
        #endregion
        #region Events       
        /// <summary>
        /// Reacts to a new index on an index control, and does nothing before initialization, while
        /// frozen, or during shutdown. A real change is recorded for audit. Groups and controls
        /// that use this control as num descriptor get their InvalidNumDesc status updated. When
        /// the index is valid and the control is not a CM slave, they are also reloaded through a
        /// load task whose Trigger is this control. An index is valid only with a single value
        /// other than -1.
        /// </summary>
        protected void IndexControlIndexChanged(IDynControl idc, ValueChangedAction action, CancelEventArgs cancelEventArgs)
        {
            if (!m_initialized)
            {
                return;
            }
            if (m_freeze)
            {
                return;
            }
            if (m_shutdown)
            {
                return;
            }
            IDynIndexControl idic = idc as IDynIndexControl;
            if (idic == null)
            {
                return;
            }
            
            bool validIndex = !idic.MultipleValue && idic.IdIndex != -1;

            lock (m_events)
            {
                if (action != ValueChangedAction.None)
                {
                    var pair = new ControlEvent()
                    {
                        Control = idc,
                        Action = action,
                        GuiValue = idic.GuiValue,
                        DeviceValue = idc.ValueString,
                    };

                    m_events.Add(pair);
                }
            }

            // The queue lock is held across task creation and AddIoTask, so the search for an
            // earlier task from the same trigger and the enqueue happen together.
            lock (m_ioTasks)
            {
                List<IDynControl> controls = new List<IDynControl>();

                // Groups without children are dropped; both lists come from references registered
                // by AddReference and AddReferenceForGroup.
                controls.AddRange(GetGroupReferences(idc.Info.AbsoluteCID, ReferenceType.GroupNumDescriptor)
                .Where(g => g.ChildControls.Count() > 0));

                controls.AddRange(GetControlReferences(idc.Info.AbsoluteCID, ReferenceType.NumDescriptor));

                UpdateNumDescStatus(controls, validIndex);

                if (!idic.IsCmSlave && validIndex && controls.Count > 0)
                {
                    LoadIoTask task = CreateLoadTask(ResolveRecursivly(controls, resolveCM: true));
                    if (task != null)
                    {
                        task.Trigger = idc;
                        task.SetTaskState(TaskState.Inited);

                        // Only pages that return true from SingleIndexControlTask replace tasks.
                        // If a load from the same index control is still queued, removeOthers then
                        // cancels every queued task, not just that one.
                        bool removeOthers = SingleIndexControlTask && m_ioTasks.ToArray().Any(t => t is LoadIoTask && (t as LoadIoTask).Trigger == idc);

                        AddIoTask(task, removeOthers);
                    }
                }
            }
        }

        /// <summary>
        /// Descends into groups and changes status only on leaf controls.
        /// </summary>
        private void UpdateNumDescStatus(IEnumerable<IDynControl> controls, bool validIndex)
        {
            foreach (var control in controls)
            {
                if (control is IDynControlGroup)
                {
                    UpdateNumDescStatus((control as IDynControlGroup).ChildControls, validIndex);
                }
                else
                {
                    if (validIndex)
                    {
                        control.ClearStatus(StatusInfo.InvalidNumDesc);
                    }
                    else
                    {
                        control.SetStatus(StatusInfo.InvalidNumDesc);
                    }
                }
            }
        }

        /// <summary>
        /// Lazy iterator: the filter runs when the caller enumerates, here inside AddRange.
        /// </summary>
        private IEnumerable<IDynControlGroup> GetGroupReferences(string name, ReferenceType refType)
        {
            foreach (var refItems in m_controlsReferences.Where(x => x.Key.Name == name && x.Key.ReferenceType == refType))
            {
                foreach (var refItem in refItems.Value)
                {
                    if (refItem.Group != null)
                    {
                        yield return refItem.Group;
                    }
                }
            }
        }

        private IEnumerable<IDynControl> GetControlReferences(string name, ReferenceType refType)
        {
            foreach (var refItems in m_controlsReferences.Where(x => x.Key.Name == name && x.Key.ReferenceType == refType))
            {
                foreach (var refItem in refItems.Value)
                {
                    if (refItem.Control != null)
                    {
                        yield return refItem.Control;
                    }
                }
            }
        }

        protected virtual bool SingleIndexControlTask
        {
            get { return false; }
        }

        /// <summary>
        /// Runs the control's OnGuiAction script only once the page is initialized and the
        /// control's parent has an absolute CID.
        /// </summary>
        protected void IndexControlValueChanged(IDynControl idc)
        {
            if(!m_initialized)
            {
                return;
            }
            if (idc == null)
            {
                return;
            }

            if (idc.ParentControl == null || idc.ParentControl.Info == null || string.IsNullOrEmpty(idc.ParentControl.Info.AbsoluteCID))
            {
                return;
            }

            idc.ExecuteScript(Methods.OnGuiAction, null);
        }

        /// <summary>
        /// Records a button press for audit without GUI or device values.
        /// </summary>
        protected void ButtonChanged(IDynControl idc)
        {
            lock (m_events)
            {
                var pair = new ControlEvent()
                {
                    Control = idc,
                    Action = ValueChangedAction.Changed,
                };
                m_events.Add(pair);
            }
        }

        /// <summary>
        /// One recorded change waiting for audit. Events recorded in this class leave Target null,
        /// so the audit call falls back to the resource view's targets.
        /// </summary>
        public class ControlEvent
        {
            public IDynControl Control;
            public ValueChangedAction Action;
            public string GuiValue, DeviceValue;
            public IIoTarget Target;
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while new events are
        /// added.
        /// </summary>
        public IEnumerable<ControlEvent> Events 
        {
            get {
                lock (m_events)
                {
                    return m_events.ToList(); // copy
                }
            }            
        }

        /// <summary>
        /// Without an OnGuiAction script, a change enables the save button; with one, the script
        /// runs and the button is left to it. With auto-save on, controls whose ID starts with
        /// bicom: or that do not support auto-save store -1 in both timing fields. Others store the
        /// tick count and a delay of 2000 ms for text boxes, 1000 ms for sliders and spin boxes,
        /// and 100 ms for any other control.
        /// </summary>
        protected void ValueChanged(IDynControl idc)
        {
            if (idc == null)
            {
                return;
            }

            if (idc.Info.CsSrc == null || !idc.Info.CsSrc.ContainsKey(Methods.OnGuiAction))
            {
                ButtonSetEnabled = true;
            }
            else
            {
                idc.ExecuteScript(Methods.OnGuiAction, null);
            }

            if (Britetec.VidosLite.ConfigManager.Settings.Settings.AutoSave)
            {
                if (idc.Info.ID.StartsWith("bicom:") || !idc.SupportAutoSave)
                {
                    m_lastValueChangedTicks = -1;
                    m_lastValueChangedSaveDelay = -1;
                }
                else
                {
                    m_lastValueChangedTicks = Environment.TickCount;
                    if (idc is DynTextBox)
                    {
                        m_lastValueChangedSaveDelay = 2000;
                    }
                    else if (idc is DynSlider)
                    {
                        m_lastValueChangedSaveDelay = 1000;
                    }
                    else if (idc is DynSpinBox)
                    {
                        m_lastValueChangedSaveDelay = 1000;
                    }
                    else
                    {
                        m_lastValueChangedSaveDelay = 100;
                    }
                }
            }

            CmLog.Log(LoggingCategory.DynLayout, "Settings changed: \"" + idc.Info.Label + "\" ID: " + idc.Info.ID);
        }

        /// <summary>
        /// Forwards a completed read to the head task when it is an IoTask; ignored during shutdown
        /// or when the queue is empty.
        /// </summary>
        public void OnLoadValuesCompleted(IDynControl idc)
        {
            if (m_shutdown)
            {
                return;
            }
            IIoTask task;
            if (m_ioTasks.TryPeek(out task))
            {
                if (task != null && task is IoTask)
                {
                    (task as IoTask).IOSuccess(idc);
                }
            }
        }

        /// <summary>
        /// Every audit record goes to both the default audit logger and the telemetry logger.
        /// </summary>
        private void InvokeAuditEvent(AuditTrailEventArgs args)
        {
            Britetec.Util.Audit.DefaultAuditLogger().Log(args);
            TelemetryLogger.Instance.Log(args);
        }

        /// <summary>
        /// Controls that audit themselves, and controls whose node sets the audit attribute to
        /// false in any letter case, are left out.
        /// </summary>
        private bool IncludeControlInAudit(IDynControl ctrl)
        {
            if (ctrl.ClassInfo.Properties.HasFlag(DCProperties.SelfManagedAudit))
            {
                return false;
            }

            if (ctrl.Info.ConfigXmlNode != null)
            {
                if (ctrl.Info.ConfigXmlNode.TryGetAttribute(AuditAttribute, out var audit) && String.Compare(audit, bool.FalseString, true) == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Audits a set of saved controls as one record. When more than one control remains, a
        /// control manager is dropped if any of its slaves is also in the set. Example: manager M
        /// saved together with slave S gives a record for S only, while M saved alone is kept. The
        /// query is lazy and is evaluated again by each Count call.
        /// </summary>
        private void OnAuditEventControlsSaved(IEnumerable<IDynControl> controls)
        {
            controls = controls.Where(c => IncludeControlInAudit(c));

            if (controls.Count() == 0)
            {
                return;
            }

            if (CmLog.Active.HasFlag(LoggingCategory.ConfigControl))
            {
                CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.INFO, "OnAuditEventControlsSaved");
            }

            // filter out only the master control from each grouped controls (eg. IControlManagers)
            if (controls.Count() > 1)
            {
                var cms = controls.Where(c => c is IControlManager).Cast<IControlManager>();
                foreach (var cm in cms)
                {
                    if (controls.Any(c => cm.IsSlave(c)))
                    {
                        // remove the IControlManager whose managed controls are present
                        controls = controls.Where(c => c != cm);
                    }
                }
            }

            if (controls.Count() == 0)
            {
                return;
            }

            // send audit
            InvokeAuditEvent(new AuditTrailEventArgs(
                ConfigXmlPage.PageGroup,
                ConfigXmlPage.NameTranslated,
                controls,
                IResourceView.Targets
            ));
        }

        /// <summary>
        /// Sends audit for single control
        /// </summary>
        public void OnAuditEvent(IDynControl target)
        {
            // Sends, then removes, the recorded events of a control and, when it is a control
            // manager, of its slaves. The include check is made on the target, not on each event's
            // control, and events are removed even when they are not audited. Events returns a
            // fresh copy on each enumeration, so the two loops read separate snapshots.
            IControlManager cm = target as IControlManager;

            var items = Events.Where(e => (e.Control == target) || (cm != null && cm.IsSlave(e.Control)));

            // send audit for control and all managed by target as IControlManager
            foreach (var item in items)
            {
                if (IncludeControlInAudit(target))
                {
                    OnAuditEvent(item);
                }
            }
            // remove control and all managed by target as IControlManager
            lock (m_events)
            {
                foreach (var item in items)
                {
                    if (m_events.Contains(item))
                    {
                        m_events.Remove(item);
                    }
                }
            }
        }

        /// <summary>
        /// The audit label is the control's label followed by the action, or the action alone when
        /// the label is empty; an event with no action gets a null label.
        /// </summary>
        internal void OnAuditEvent(ControlEvent e)
        {
            string operation = null;
            if (e.Action != ValueChangedAction.None)
            {
                operation = e.Control.Info.Label;
                if (string.IsNullOrEmpty(operation))
                {
                    operation = e.Action.ToString();
                }
                else
                {
                    operation = String.Format("{0}: {1}", operation, e.Action.ToString());
                }
            }
            OnAuditEvent(e.Control, e.GuiValue, e.DeviceValue, e.Target, operation);
        }

        /// <summary>
        /// Sends audit for single control
        /// </summary>
        /// <param name="control">Control to send audit for</param>
        /// <param name="guiValue">Value shown on the Control</param>
        /// <param name="deviceValue">Value that has been set on the device</param>
        /// <param name="target"></param>
        /// <param name="label">Describes operation on control</param>
        public void OnAuditEvent(IDynControl control, string guiValue, string deviceValue, IIoTarget target = null, string label = null)
        {
            // A null target means all targets of the resource view.
            if (target == null)
            {
                target = IResourceView.Targets;
            }

            if (CmLog.Active.HasFlag(LoggingCategory.ConfigControl))
            {
                CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.INFO, "ConfigControl.SendAuditTrail");
            }

            // send audit                
            InvokeAuditEvent(new AuditTrailEventArgs(
                ConfigXmlPage.PageGroup,
                ConfigXmlPage.NameTranslated,
                control,
                guiValue,
                deviceValue,
                target,
                label
            ));
        }

        /// <summary>
        /// Sends event (not data audit!) for any logic(not control) change, which should be also logged
        /// </summary>
        /// <param name="_event">Contains description of event what has happen</param>
        /// <param name="target"></param>
        public void OnAuditEvent(AuditTrailEventArgs.Event _event, IIoTarget target = null)
        {
            // A null target means all targets of the resource view; the record carries only the
            // target and the event.
            if (target == null)
            {
                target = IResourceView.Targets;
            }

            if (CmLog.Active.HasFlag(LoggingCategory.ConfigControl))
            {
                CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.INFO, "ConfigControl.SendAuditTrail");
            }

            // send audit                
            InvokeAuditEvent(new AuditTrailEventArgs(target, _event));
        }

        /// <summary>
        /// The device value is passed as both the GUI value and the device value, and the targets
        /// are always those of the resource view.
        /// </summary>
        public void OnAuditEvent(IDynControl control, string deviceValue, string label = null)
        {
            if (CmLog.Active.HasFlag(LoggingCategory.ConfigControl))
            {
                CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.INFO, "ConfigControl.SendAuditTrail");
            }
            // send audit
            InvokeAuditEvent(new AuditTrailEventArgs(
                this.ConfigXmlPage.PageGroup,
                this.ConfigXmlPage.NameTranslated,
                control,
                deviceValue,
                deviceValue,
                this.IResourceView.Targets,
                label
            ));
        }

        /// <summary>
        /// Sends audit for single control that has been inserted as CoreCommand
        /// </summary>
        /// <param name="vo">Command that has been written to device</param>
        /// <param name="val">Value that has been set on the Control</param>
        [Obsolete("this is awful. just call the CC after successful write")]
        public void OnAuditEvent(Utility.ValueOptions vo, object val)
        {
            // Flushes the control's recorded events first. If a callback exists and the control
            // audits itself or is being saved, the audit comes from the control and nothing more
            // is sent. Otherwise the record gets an empty GUI value, the value as text, or as
            // HexBinary text for a byte array, and the command ID as label.
            var ctrl = vo.DynControl;
            if (ctrl != null)
            {
                OnAuditEvent(ctrl);
            }

            if (vo.Callback != null && ctrl != null)
            {
                if (ctrl.ClassInfo.Properties.HasFlag(DCProperties.SelfManagedAudit) || ctrl.State == ControlState.Saving
                    || (ctrl.State == ControlState.Changed && State == PageState.Saving))
                {
                    // control sends audit itself
                    // or audit will be sent in OnValueChanged of this control (invoked after OnValueSend cc callback)
                    return;
                }
            }

            if (IResourceView == null || IResourceView.Targets == null)
            {
                return;
            }

            IIoTarget target = IResourceView.Targets;
            string deviceValue = val != null ? val.ToString() : null;
            if (val is byte[])
            {
                deviceValue = HexBinary.ToString(val as byte[]);
            }

            OnAuditEvent(ctrl, string.Empty, deviceValue, target, vo.CommandID);
        }

        /// <summary>
        /// Sends audit for single control that has been send via
        /// IIoTarget
        /// !!!WARNING - Use this API ONLY if you send key-values that are documented to be send via IIoTarget!!!
        /// </summary>
        /// <param name="id">Control id that has been written to device</param>
        /// <param name="value">Value that has been set on the Control</param>
        /// <param name="target"></param>
        [Obsolete("do not use.")]
        public void OnAuditEvent(string id, string value, IIoTarget target = null)
        {
            // Audits a raw id and value pair without any control; a null target means all targets
            // of the resource view.
            if (target == null)
            {
                target = IResourceView.Targets;
            }

            if (CmLog.Active.HasFlag(LoggingCategory.ConfigControl))
            {
                CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.INFO, "ConfigControl.SendAuditTrail");
            }

            // send audit
            InvokeAuditEvent(new AuditTrailEventArgs(
                target,
                ConfigXmlPage.PageGroup,
                ConfigXmlPage.NameTranslated,
                id,
                value
            ));
        }
        /// <summary>
        /// A confirmed write goes to the head task when it is a save task; otherwise the write
        /// happened outside any save task, and the control is audited at once.
        /// </summary>
        public void OnValueSaved(IDynControl idc)
        {
            if (m_shutdown)
            {
                return;
            }

            // filter out INITED tasks, since we can't really get ValueSaved if the task is INITED. ValueSaved 
            //may be called by ThreadPool.QueueUserWorkItem(scheduling), after we've dequeued and already disposed the task.
            {
                IIoTask task;
                if (m_ioTasks.TryPeek(out task))
                {
                    if (task != null && task.TaskType == TaskType.SaveValues)
                    {
                        (task as SaveIoTask).IOSuccess(idc);
                        return;
                    }
                }
            }

            // value has been saved outside(via cc api) of saving task
            OnAuditEventControlsSaved(new IDynControl[] { idc });
        }

        /// <summary>
        /// Forwards a read/write error to the head task when it is an IoTask; with no such task the
        /// error is dropped.
        /// </summary>
        public virtual void OnValueReadWriteError(IDynControl idc)
        {
            if (m_shutdown)
            {
                return;
            }

            IIoTask task;
            m_ioTasks.TryPeek(out task);

            if (task != null && task is IoTask)
            {
                (task as IoTask).IOError(idc);
            }
        }
        #endregion

        /// <summary>
        /// Ensures that a control manager exists for a cm: reference. When nothing is registered at
        /// absoluteCID and controlName is a known control type, the CID is redirected to a
        /// page-level CID built from the page CID and the name. The redirect is stored in
        /// m_globalCmMap, absoluteCID is rewritten, and the manager is created once through
        /// DynControlFactory. An unknown name leaves absoluteCID unchanged.
        /// </summary>
        public void CheckCreteGlobalCM(string controlName, ref string absoluteCID)
        {
            if (!DynControls.Contains(absoluteCID))
            {
                var guid = DynControlInstanceInfo.ToAbsoluteCID(m_configXmlPage.AbsoluteCID, controlName);
                if (DynControlCollection.Control.TryGetValue(controlName, out var ctype))
                {
                    m_globalCmMap[absoluteCID] = guid;
                    absoluteCID = guid;

                    if (!DynControls.Contains(guid))
                    {
                        ConfigXmlElement e = new ConfigXmlElement(guid, m_configXmlPage, controlName);
                        bool dnd = false;
                        FinishControlInit(e, Britetec.VidosLite.ConfigManager.Controls.DynLayout.BaseComponents.DynControlFactory.Create(e, this, null), null, ref dnd, Create.Allowed);
                    }
                }
            }
        }

        /// <summary>
        /// Keys the reference by the CID of value resolved against the group, which is how
        /// IndexControlIndexChanged finds the groups driven by that index control.
        /// </summary>
        public void AddReferenceForGroup(IDynControlGroup group, string value)
        {
            string absoluteGroupCID = group.Info.ToAbsoluteCID(value);
            AddRefference(new ReferenceInfo(absoluteGroupCID, ReferenceType.GroupNumDescriptor), new Reference(numDescSource, value, group));
        }

        /// <summary>
        /// Builds a new list each time rather than appending, so a list that is being iterated is
        /// never changed by an add. Duplicate references are not filtered out.
        /// </summary>
        private void AddRefference(ReferenceInfo ri, Reference reference)
        {
            List<Reference> refs = new List<Reference>();
            if (m_controlsReferences.ContainsKey(ri))
            {
                refs.AddRange(m_controlsReferences[ri]);
            }
            refs.Add(reference);
            m_controlsReferences[ri] = refs;
        }

        /// <summary>
        /// Deferred: the attribute is set on the control when ResolveControlReferences runs.
        /// </summary>
        public void AddAttribute(IDynControl dyncontrol, string attribute, string value)
        {
            m_controlAttributes.Add(new AddReferenceHelper(dyncontrol, attribute, value));
        }

        public class AddReferenceHelper
        {
            public IDynControl dyncontrol;
            public string attrName;
            public string attrValue;
            public AddReferenceHelper(IDynControl d, string a, string r)
            {
                this.dyncontrol = d;
                this.attrName = a;
                this.attrValue = r;
            }
        }

        /// <summary>
        /// Registers a reference from a control attribute. numDescSource on a group makes a group
        /// reference. On a control it makes a NumDescriptor reference keyed by value resolved
        /// against the parent group, or against the page when there is none. A cm: value makes an
        /// Attribute reference keyed by the manager's CID, with value reduced to its key part. Any
        /// other value is logged and ignored.
        /// </summary>
        public void AddReference(IDynControl dyncontrol, string attribute, string value)
        {
            if (dyncontrol == null)
            {
                return;
            }

            ReferenceInfo ri = null;

            if (dyncontrol != null && dyncontrol is IDynControlGroup && attribute == numDescSource)
            {
                AddReferenceForGroup(dyncontrol as IDynControlGroup, value);
                return;
            }

            string absoluteReferenceCID = null;

            if(attribute == numDescSource)
            {
                if(dyncontrol.ParentControl != null)
                {
                    absoluteReferenceCID = dyncontrol.ParentControl.Info.ToAbsoluteCID(value);
                }
                else
                {
                    absoluteReferenceCID = DynControlInstanceInfo.ToAbsoluteCID(m_configXmlPage.AbsoluteCID, value);
                }
                ri = new ReferenceInfo(absoluteReferenceCID, ReferenceType.NumDescriptor);
            }
            else if (TryResolveCM(value, dyncontrol, out value, out absoluteReferenceCID))
            {
                ri = new ReferenceInfo(absoluteReferenceCID, ReferenceType.Attribute);
            }
            else
            {
                CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.VERBOSE, "LogicDynTabPage.AddReference: Unknown reference exception " + value);
                return;
            }

            if (ri != null)
            {
                AddRefference(ri, new Reference(attribute, value, dyncontrol));
            }
        }

        /// <summary>
        /// Attribute name that marks a num-descriptor reference.
        /// </summary>
        internal static string numDescSource = "numDescSource";

        /// <summary>
        /// Same parse as TryResolveCM, with the key part discarded.
        /// </summary>
        private bool TryGetCmAbsoluteCID(string value, IDynControl dyncontrol, out string absoluteCID)
        {
            return TryResolveCM(value, dyncontrol, out var serial, out absoluteCID);
        }

        /// <summary>
        /// Parses values of the form cm:name:key. Example: cm:Mgr:Level gives controlName Mgr and
        /// key Level. absoluteCID is Mgr resolved against the parent group or the page, and
        /// CheckCreteGlobalCM may then redirect it. Values without the cm: prefix return false. A
        /// value that does not split into exactly three non-empty parts, such as cm::x, is logged
        /// and returns false.
        /// </summary>
        private bool TryResolveCM(string value, IDynControl dyncontrol, out string key, out string absoluteCID)
        {
            absoluteCID = string.Empty;
            key = string.Empty;

            if (value != null && value.Length > 3 && value[0] == 'c' && value[1] == 'm' && value[2] == ':')
            {
                var splitted = value.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                if (splitted.Length != 3)
                {
                    CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.VERBOSE, "LogicDynTabPage.AddReference: Wrong reference " + value);
                    // only reference is defined.
                    return false;
                }
                key = splitted[2];
                string controlName = splitted[1];
                if (dyncontrol.ParentControl != null)
                {
                    absoluteCID = dyncontrol.ParentControl.Info.ToAbsoluteCID(controlName);
                }
                else
                {
                    absoluteCID = DynControlInstanceInfo.ToAbsoluteCID(m_configXmlPage.AbsoluteCID, controlName);
                }

                CheckCreteGlobalCM(controlName, ref absoluteCID);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the attribute references of c from their control managers, or those of every
        /// control when c is null, then removes c from DynControls. It iterates a copy of the
        /// dictionary but removes items from the shared per-key lists. Num-descriptor references
        /// are left in place.
        /// </summary>
        public void DeregisterControl(IDynControl c)
        {
            var referencesSnapshot = new Dictionary<ReferenceInfo, List<Reference>>(m_controlsReferences);

            foreach (var item in referencesSnapshot)
            {
                ReferenceType refType = item.Key.ReferenceType;
                switch (refType)
                {
                    case ReferenceType.GroupNumDescriptor:
                    case ReferenceType.NumDescriptor:
                        break;
                    case ReferenceType.Attribute:
                        foreach (Reference remove in DeregisterControl(item.Key.Name, item.Value, c))
                        {
                            item.Value.Remove(remove);
                        }
                        break;
                }
            }
            if (c != null)
            {
                DynControls.Remove(c.Info.AbsoluteCID);
            }
        }

        /// <summary>
        /// Collects the references under this key that belong to c, or all of them when c is null,
        /// and tells the manager to deregister each one. A reference without a control throws. The
        /// currently registered instance is preferred over the one stored in the reference, and a
        /// missing or non-manager target is only logged.
        /// </summary>
        protected List<Reference> DeregisterControl(string name, List<Reference> references, IDynControl c)
        {
            List<Reference> result = new List<Reference>();
            foreach (Reference reference in references)
            {
                if (reference.Control == null)
                {
                    throw new Exception("Attribute " + reference.Name + " has not valid control.");
                }

                IDynControl controlDef = GetControlByCID(reference.Control.Info.AbsoluteCID);
                if (controlDef == null)
                {
                    controlDef = reference.Control;
                }

                if (c == null || controlDef == c)
                {
                    result.Add(reference);
                    IDynControl managedControl = GetControlByCID(name, resolved: true);
 
                    if (managedControl != null && managedControl is IControlManager)
                    {
                        (managedControl as IControlManager).DeregisterControl(controlDef, reference.Name, reference.Value);
                    }
                    else
                    {
                        CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.DEBUG, "LogicDynTabPage.ResolveControlReferences: Refereed control doesn't exist or it is not IControlManager. Name: " + reference.Name + ", value: " + reference.Value);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Applies the queued attributes first, so they are in place before managers register their
        /// controls, then resolves a copy of the reference dictionary. Each call registers every
        /// current reference again.
        /// </summary>
        public void ResolveControlReferences()
        {
            PerformanceDebugLogger.Log("ResolveControlReferences()2", PerformanceDebugLogger.PerformanceLoggerSource.Other);
            List<AddReferenceHelper> controlAtributes = new List<AddReferenceHelper>(m_controlAttributes);
            m_controlAttributes.Clear();
            Dictionary<ReferenceInfo, List<Reference>> references;

            foreach (AddReferenceHelper attributeUpdate in controlAtributes)
            {
                if (attributeUpdate.dyncontrol != null)
                {
                    attributeUpdate.dyncontrol.SetAttribute(attributeUpdate.attrName, attributeUpdate.attrValue);
                }
            }

            references = new Dictionary<ReferenceInfo, List<Reference>>(m_controlsReferences);
            ResolveControlReferences(references);
        }

        /// <summary>
        /// Num-descriptor references set IndexCtrl on their group or control to the control found
        /// under the key, or to null when that control is not an index control; a key with no
        /// control is skipped. Attribute references register the current instance of the referring
        /// control with the manager found under the key; a reference without a control throws.
        /// </summary>
        protected void ResolveControlReferences(Dictionary<ReferenceInfo, List<Reference>> references)
        {
            foreach (var item in references)
            {
                ReferenceType refType = item.Key.ReferenceType;
                switch (refType)
                {
                    case ReferenceType.GroupNumDescriptor:
                    case ReferenceType.NumDescriptor:
                    {
                        IDynControl controlByCID = null;
                        controlByCID = GetControlByCID(item.Key.Name, true);

                        if (controlByCID == null)
                        {
                            continue;
                        }

                        foreach (Reference ctrl in item.Value)
                        {
                            if (ctrl.Group != null)
                            {
                                ctrl.Group.IndexCtrl = controlByCID as IDynIndexControl;
                            }

                            if (ctrl.Control != null)
                            {
                                ctrl.Control.IndexCtrl = controlByCID as IDynIndexControl;
                            }
                        }
                    }
                    break;

                    case ReferenceType.Attribute:
                    {
                        foreach (Reference reference in item.Value)
                        {
                            if (reference.Control == null)
                            {
                                throw new Exception("Attribute " + reference.Name + " has not valid control.");
                            }

                            IDynControl controlByCID = GetControlByCID(reference.Control.Info.AbsoluteCID);
                            if (controlByCID == null)
                            {
                                controlByCID = reference.Control;
                            }

                            IDynControl managedControl = GetControlByCID(item.Key.Name, resolved: true);
                            if (managedControl != null && managedControl is IControlManager)
                            {
                                (managedControl as IControlManager).RegisterControl(controlByCID, reference.Name, reference.Value);
                            }
                            else
                            {
                                CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.DEBUG, "LogicDynTabPage.ResolveControlReferences: Refereed control doesn't exist or it is not IControlManager. Name: " + reference.Name + ", value: " + reference.Value);
                            }
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Runs a script method on each non-group control that has a parent. It stops and returns
        /// the first result that aborts saving, and otherwise returns null; during shutdown it
        /// returns null at once.
        /// </summary>
        public ExecuteGeneratedMethodResult ExecConfigXmlLibMethodInControls(IEnumerable<IDynControl> controls, Methods method, object[] parameters = null)
        {
            if (m_shutdown)
            {
                return null;
            }

            foreach (IDynControl control in controls)
            {
                if (control is IDynControlGroup)
                {
                    continue;
                }

                if (control.ParentControl == null)
                {
                    continue;
                }
                
                ExecuteGeneratedMethodResult result = control.ExecuteScript(method, parameters);
                if (result != null && result.Status == ExecuteGeneratedMethodResult.StatusEn.Aborted
                    && result.Details == ExecuteGeneratedMethodResult.DetailsEn.AbortSave)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs a script method on each group that has script sources. It stops and returns the
        /// first result that aborts saving or failed with a config service exception, and otherwise
        /// returns null.
        /// </summary>
        public ExecuteGeneratedMethodResult ExecConfigXmlLibMethodInGroups(IEnumerable<IDynControlGroup> groups, Methods method, object[] parameters = null)
        {
            if (m_shutdown)
            {
                return null;
            }

            foreach (IDynControlGroup group in groups)
            {
                if(group == null || group.Info == null || group.Info.CsSrc == null)
                {
                    continue;
                }

                ExecuteGeneratedMethodResult result = group.ExecuteScript(method, parameters);

                if(result == null)
                {
                    continue;
                }
                if (result.Status == ExecuteGeneratedMethodResult.StatusEn.Aborted
                    && result.Details == ExecuteGeneratedMethodResult.DetailsEn.AbortSave)
                {
                    return result;
                }
                if (result.Status == ExecuteGeneratedMethodResult.StatusEn.Failed &&
                    result.Details == ExecuteGeneratedMethodResult.DetailsEn.ConfigServiceException)
                {
                    return result;
                }
            }
            return null;
        }

        protected virtual void OnPageLoaded(bool success)
        {
        }

        protected void SetPageInited()
        {
            m_initialized = true;
            DynTabControl.Enabled = true;
        }

        public IDynTabControl DynTabControl
        {
            get
            {
                return m_iDynTabControl;
            }
        }

        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        public virtual string Text
        {
            get
            {
                return m_text;
            }
            set
            {
                m_text = value;
            }
        }

        public ConfigXmlPage ConfigXmlPage
        {
            get
            {
                return m_configXmlPage;
            }
        }

        public uint SessionID
        {
            get
            {
                lock (this)
                {
                    return m_sessionID;
                }
            }
        }

        /// <summary>
        /// Null when no tab control is attached.
        /// </summary>
        public virtual Britetec.VidosLite.ConfigManager.Controls.IResourceView IResourceView
        {
            get
            {
                if(m_iDynTabControl == null)
                {
                    return null;
                }
                return m_iDynTabControl.ResourceView;
            }
        }

        /// <summary>
        /// The base version returns null, and LoadValues reads InvokeRequired from it before
        /// anything else.
        /// </summary>
        public virtual System.ComponentModel.ISynchronizeInvoke Sync
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a new ArrayList of target devices on each read.
        /// </summary>
        internal System.Collections.ArrayList DevicesArrayList
        {
            get
            {
                return IResourceView.Targets.Devices.ToArrayList();
            }
        }


        /// <summary>
        /// Orders controls so that one whose CID contains another's comes first, which puts
        /// children before their parent group. Unrelated CIDs are in descending string order, and a
        /// null goes after a non-null. Example: P/G/C sorts before P/G.
        /// </summary>
        private static Comparison<IDynControl> s_cidSorter = new Comparison<IDynControl>(
            delegate(IDynControl x, IDynControl y)
            {
                if (x == null && y != null)
                    return 1;
                else if (x != null && y == null)
                    return -1;
                else if (x.Info.AbsoluteCID == y.Info.AbsoluteCID)
                    return 0;
                else if (x.Info.AbsoluteCID.Contains(y.Info.AbsoluteCID))
                    return -1;
                else if (y.Info.AbsoluteCID.Contains(x.Info.AbsoluteCID))
                    return 1;
                else
                    return -1 * string.Compare(x.Info.AbsoluteCID, y.Info.AbsoluteCID);
            });


        /// <summary>
        /// Saves the named controls' current values without cancelling other tasks. Unknown CIDs
        /// and controls with multiple values are skipped, and onDone is handed to the task.
        /// </summary>
        public void SaveValueByCID(string[] cid, Action<bool> onDone = null)
        {
            SaveIoTask task = new SaveIoTask(this, false, true);
            task.OnDone = onDone;

            foreach (IDynControl dynControl in GetControlByCID(cid))
            {
                if (!dynControl.MultipleValue)
                {
                    task.AddControl(dynControl);
                }
            }
            task.SetTaskState(TaskState.Inited);
            this.AddIoTask(task, removeOthers: false);
        }

        /// <summary>
        /// Derived from the queue head: a save-type task means Saving, any other task means
        /// Loading, and an empty queue gives LastState.
        /// </summary>
        public PageState State
        {
            get
            {
                IIoTask task;
                if (!m_ioTasks.TryPeek(out task))
                {
                    return LastState;
                }

                switch (task.TaskType)
                {
                    case TaskType.SaveValues:
                    case TaskType.SetValues:
                    case TaskType.SetValuesCc:
                        return PageState.Saving;
                    default:
                        return PageState.Loading;
                }
            }
        }

        /// <summary>
        /// Shows the given message, or a default reset text, and tells the tab control to reload
        /// after the devices reset.
        /// </summary>
        public void ShowResetDevicesMessage(string message = null)
        {
            SetInfoMessage(tr("Configuration Manager"), message == null ?
                tr("Device is going to reset") : message, InfoMessageIcon.Wrench);
            m_iDynTabControl.ReloadAfterDeviceReset = true;
        }

        /// <summary>
        /// Loads the named controls. Nothing happens while frozen, and onDone is not called then.
        /// If the page's own CID is among them, the whole page reloads and onDone gets true.
        /// Otherwise the controls and their group children, without CM resolution, go into one load
        /// task, and onDone gets false when no control is found or no task is created.
        /// </summary>
        public void LoadValueByCID(string[] cid, Action<bool> onDone = null)
        {
            if (m_freeze)
            {
                return;
            }

            if (cid.Any(c => c == m_configXmlPage.AbsoluteCID))
            {
                this.LoadValues(p => { onDone?.Invoke(true); });
                return;
            }

            var controls = GetControlByCID(cid);
            if (controls != null && controls.Count > 0)
            {
                List<IDynControl> allControls = ResolveRecursivly(controls, resolveCM: false);
                LoadIoTask task = CreateLoadTask(allControls);
                if (task != null)
                {
                    task.OnDone = onDone;
                    AddIoTask(task);
                }
                else
                {
                    onDone?.Invoke(false);
                }
                controls.Clear();
            }
            else
            {
                onDone?.Invoke(false);
            }
        }

        /// <summary>
        /// Depth-first collection of a control and all its descendants, skipping ones already in
        /// the list.
        /// </summary>
        private void GetChildControls(IDynControl control, List<IDynControl> controls)
        {
            if (!controls.Contains(control))
            {
                controls.Add(control);
            }

            IDynControlGroup group = control as IDynControlGroup;
            if (group != null)
            {
                foreach (var child in group.ChildControls)
                {
                    GetChildControls(child, controls);
                }
            }
        }

        #region Enable by name

        // Due to bad ID definition this is not CID
        public void EnableValue(string cid, bool status)
        {
            // A named group contributes its direct children and itself, and an empty CID means
            // every control unless the page is shutting down. Controls are sorted children first,
            // each gets AlwaysDisabled set to the inverse of status, and the tab control gets the
            // same CID and status even when nothing matched.
            List<IDynControl> controls = new List<IDynControl>();
            if (!string.IsNullOrEmpty(cid))
            {
                IDynControl ctrl = GetControlByCID(cid);
                if (ctrl is IDynControlGroup)
                {
                    controls.AddRange(DynControlsForGroup(cid));
                }

                if (ctrl != null)
                {
                    controls.Add(ctrl);
                }
            }
            else if (!m_shutdown)
            {
                controls.AddRange(DynControls);
            }

            controls.Sort(s_cidSorter);

            foreach (var ctrl in controls)
            {
                if (ctrl != null)
                {
                    // Disable
                    ctrl.AlwaysDisabled = !status;
                }
            }

            m_iDynTabControl.EnableTabPage(cid, status);
        }

        /// <summary>
        /// The base version only stores the flag.
        /// </summary>
        public virtual void SetAlwaysDisabled(bool value, bool excludeTab = false)
        {
            m_alwaysDisabled = value;
        }

        public bool AlwaysDisabled
        {
            get
            {
                return m_alwaysDisabled;
            }
        }
        #endregion
    }
}
