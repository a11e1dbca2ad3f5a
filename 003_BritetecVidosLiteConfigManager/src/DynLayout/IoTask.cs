/*
 * Tracks a set of controls, grouped by read priority, whose load or save replies arrive through
 * IOSuccess and IOError. The task finishes once every non-slave control is Loaded or Error.
 * Sub-tasks can be queued on it: after its own controls settle, CheckIOStatus calls
 * HandleNextInternalTask, which starts the queue head. That sub-task's finish event dequeues it,
 * records its result by TaskID and starts the next one. While sub-tasks run, IO callbacks and
 * status checks go to the head sub-task, and the task succeeds only if its own controls and every
 * sub-task succeeded.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	// IoTask is a set of controls to be loaded or saved. 
	// IoTask is completed when status for all its controls has been set. 
	public class IoTask : TaskBase
	{
        /// <summary>
        /// Inverts the default comparer, so a SortedList built with it orders keys from largest to
        /// smallest; keys 1, 5, 3 come out as 5, 3, 1.
        /// </summary>
        private class DescCmp<T> : IComparer<T>
        {
            public int Compare(T x, T y)
            {
                return Comparer<T>.Default.Compare(y, x);
            }
        }

        /// <summary>
        /// Outcome of this task's own controls, set by CheckIOStatus and combined with the sub-task
        /// results once the queue is empty.
        /// </summary>
        internal IoTask.TaskResult TaskResultState = TaskResult.unknown;
        internal enum TaskResult
		{
			unknown = 0,
			success,
			failure
		}

        public Func<bool> BeforeRunTask;
        public Action AfterRunTask;

        protected ConcurrentQueue<IoTask> m_internalTasks;
        /// <summary>
        /// Created on first access; code that must not create the queue checks m_internalTasks for
        /// null instead.
        /// </summary>
        protected ConcurrentQueue<IoTask> InternalTasks
        {
            get
            {
                if (m_internalTasks == null)
                {
                    m_internalTasks = new ConcurrentQueue<IoTask>();
                }
                return m_internalTasks;
            }
        }
        /// <summary>
        /// Set when the first sub-task is started and not cleared in this class; from then on IO
        /// callbacks and status checks are forwarded to the queue head instead of finishing this
        /// task.
        /// </summary>
        protected bool m_handlingInternalTasks = false;
        /// <summary>
        /// Result per sub-task ID: unknown when queued, then success or failure when it finishes,
        /// or failure when it is canceled.
        /// </summary>
        private ConcurrentDictionary<int, TaskResult> m_internalTasksResults;
        private ConcurrentDictionary<int, TaskResult> InternalTasksResults
        {
            get
            {
                if (m_internalTasksResults == null)
                {
                    m_internalTasksResults = new ConcurrentDictionary<int, TaskResult>();
                }
                return m_internalTasksResults;
            }
        }

        /// <summary>
        /// Counts from the previous CheckIOStatus pass, kept so the status is logged only when the
        /// loaded or error count changes.
        /// </summary>
        private int m_actual;
        private int m_error;
        private int m_total;

        public IoTask(LogicDynTabPage tabPage) : base(tabPage)
        {
        }

        public override void Cancel()
        {
            // Each queued sub-task is unsubscribed before it is canceled, so its own finish cannot
            // reach OnInternalTaskStateChanged and start the next sub-task; its result is recorded
            // as failure.
            IIoTask[] taskArray = new IIoTask[0];
            if (m_internalTasks != null)
            {
                taskArray = m_internalTasks.ToArray();
            }
            foreach (var task in taskArray)
            {
                task.TaskStateChanged -= OnInternalTaskStateChanged;
                InternalTasksResults.AddOrUpdate(task.TaskID, TaskResult.failure, (key, oldVal) => TaskResult.failure);
                task.Cancel();
                task.Dispose();
            }
            base.Cancel();
        }

        /// <summary>
        /// Returns a copy with new per-priority lists, so callers can walk and clear the copy
        /// without touching m_controls; with reverse, the highest priority comes first.
        /// </summary>
        protected SortedList<int, List<IDynControl>> CopyControlList(bool reverse = false)
        {
            SortedList<int, List<IDynControl>> retval = new SortedList<int, List<IDynControl>>();
            if (reverse)
            {
                retval = new SortedList<int, List<IDynControl>>(new DescCmp<int>());
            }

            foreach (var k in m_controls.Keys)
            {
                retval.Add(k, new List<IDynControl>(m_controls[k]));
            }
            return retval;
        }

        /// <summary>
        /// Clears the list stored under each key of m_controls and then empties the map itself; the
        /// keys are read with the indexer, so the map passed in must hold every key of m_controls,
        /// as copies from CopyControlList do.
        /// </summary>
        protected void ClearControlList(SortedList<int, List<IDynControl>> list)
        {
            if (list == null) { return; }
            if (m_controls == null) { return; }
            foreach (var k in m_controls.Keys)
            {
                if (list[k] != null)
                {
                    list[k].Clear();
                }
            }
            list.Clear();
        }

        /// <summary>
        /// Refuses the sub-task once this task is canceled, finished or disposed; otherwise it
        /// queues the task and resets its result to unknown, so re-adding a TaskID starts fresh.
        /// The lock makes concurrent AddInternalTask calls check the state and enqueue one at a
        /// time.
        /// </summary>
        public virtual bool AddInternalTask(IoTask task)
        {
            lock (this)
            {
                if (TaskState.HasFlag(TaskState.Canceled) || TaskState.HasFlag(TaskState.Finished) || TaskState.HasFlag(TaskState.Disposed))
                {
                    return false;
                }
                InternalTasks.Enqueue(task);
                InternalTasksResults.AddOrUpdate(task.TaskID, TaskResult.unknown, (oldKey, oldVal) => TaskResult.unknown);
                return true;
            }
        }

        protected virtual void HandleNextInternalTask()
        {
            m_handlingInternalTasks = true;
            if (InternalTasks.Count == 0)
            {
                // Success needs every recorded sub-task result and this task's own result to be
                // success; for example own success with results {success, failure} finishes as
                // OperationFailed, and so does a recorded unknown.
                var resultFlag = InternalTasksResults.Values.Any(r => r != TaskResult.success);
                SetTaskState(TaskState.Finished | (resultFlag || TaskResultState != TaskResult.success ? TaskState.OperationFailed : TaskState.OperationSuccess));
                return;
            }
            {
                if (InternalTasks.TryPeek(out IoTask task))
                {
                    if (task == null) return;

                    // Subscribe before starting, then report the current state by hand while the
                    // sub-task is still the queue head, because a sub-task can finish inside
                    // StartTask before any event reaches this handler.
                    task.TaskStateChanged += OnInternalTaskStateChanged;
                    task.StartTask();
                    if (InternalTasks.TryPeek(out IoTask head) && head == task)
                    {
                        OnInternalTaskStateChanged(task, task.State);
                    }
                }
            }
        }

        /// <summary>
        /// Called by the event and by the manual call; the manual call is made only while the
        /// sub-task is still the queue head. The queue-head check and the result that may be set
        /// only once both throw on a mismatch.
        /// </summary>
        protected virtual void OnInternalTaskStateChanged(IIoTask task, TaskState state)
        {
            // Only finish transitions count here; a finish with neither outcome flag records
            // unknown, which the empty-queue check treats as failure, and if both flags are set
            // success wins because it is checked last.
            if (state.HasFlag(TaskState.Finished))
            {
                TaskResult result = TaskResult.unknown;
                if (state.HasFlag(TaskState.OperationFailed))
                {
                    result = TaskResult.failure;
                }
                if (state.HasFlag(TaskState.OperationSuccess))
                {
                    result = TaskResult.success;
                }
                // The finished sub-task must be the queue head; dequeuing it and then calling
                // HandleNextInternalTask runs the queue strictly in order, each finish starting
                // the next sub-task on the same call stack.
                if (InternalTasks.TryDequeue(out IoTask wantedTask))
                {
                    if (wantedTask.TaskID != task.TaskID)
                    {
                        throw new Exception("Wrong ID of IndexControlLoadTask");
                    }
                    InternalTasksResults.AddOrUpdate(task.TaskID, result, (oldKey, oldVal) =>
                    {
                        if (oldVal != TaskResult.unknown)
                        {
                            throw new Exception("internal task result status already set");
                        }
                        return result;
                    });
                    // The sub-task is disposed here as soon as its finish is recorded.
                    task.Dispose();
                    HandleNextInternalTask();
                }
            }
        }

        /// <summary>
        /// Controls may only be added while the task still has the Created flag; frozen controls
        /// are skipped, and a control already listed under its read priority is not added twice.
        /// </summary>
        public void AddControl(IDynControl idc)
        {
            lock (m_controls)
            {
                if (!TaskState.HasFlag(TaskState.Created))
                {
                    throw new Exception("controls can be added only for new task");
                }
                if (idc.State == ControlState.Freeze)
                { 
                    return; 
                }
                if (!m_controls.ContainsKey(idc.ReadPriority)) 
                { 
                    m_controls.Add(idc.ReadPriority,new List<IDynControl>()); 
                }
                
                if (!m_controls[idc.ReadPriority].Contains(idc))
                { 
                    m_controls[idc.ReadPriority].Add(idc); 
                }
            }
        }

        /// <summary>
        /// Compares by reference across all priorities and stops at the first match; a null control
        /// map yields false.
        /// </summary>
        public bool ContainsControl(IDynControl control)
        {
            bool retval = false;
            if (m_controls != null)
            {
                foreach (var l in m_controls.Values)
                {
                    foreach (var c in l)
                    {
                        if (c == control)
                        {
                            retval = true; 
                            break;
                        }
                    }
                    if (retval)
                    {
                        break;
                    }
                }
            }
            return retval;
        }

        internal virtual void IOError(IDynControl idc)
        {
            if (idc != null)
            {
                // The message is only built when the DynLayout log category is active.
                if (CmLog.Active.HasFlag(LoggingCategory.DynLayout))
                {
                    CmLog.Log(LoggingCategory.DynLayout, TaskInfo + string.Format("Error {0}", idc.Info.AbsoluteCID));
                }
            }
            if (m_handlingInternalTasks)
            {
                // While sub-tasks run, the error is also passed to the head sub-task, so the one
                // currently waiting counts it.
                if (InternalTasks.TryPeek(out IoTask task))
                {
                    task.IOError(idc);
                }
            }
            CheckIOStatus();
        }

        internal virtual void IOSuccess(IDynControl idc)
        {
            if (m_handlingInternalTasks)
            {
                if (InternalTasks.TryPeek(out IoTask task))
                {
                    task.IOSuccess(idc);
                }
            }
            CheckIOStatus();
        }

        internal virtual void CheckIOStatus()
        {
            // Replies that arrive before the task waits for responses are not counted here;
            // StartTask calls this method once after setting WaitingForResp.
            if (!m_taskState.HasFlag(TaskState.WaitingForResp))
            {
                return;
            }
            int actual = 0;
            int error = 0;
            int total = 0;

            // IDs of controls that are neither loaded nor in error, used only for the status log.
            List<string> tmp = new List<string>();
            // An exception while walking the control lists ends the count early and is swallowed;
            // the next IO callback counts again from zero.
            try
            {
                foreach (var cll in m_controls.Values)
                {
                    foreach (var c in cll)
                    {
                        if (!c.IsCmSlave)
                        {
                            total++;
                            if (c.State == ControlState.Loaded)
                            {
                                actual++;
                            }
                            else if (c.State == ControlState.Error)
                            {
                                error++;
                            }
                            else
                            {
                                tmp.Add(c.Info.AbsoluteCID);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            if (m_actual != actual || m_error != error)
            {
                LogIOStatus(actual, error, total, tmp, InternalTasks.Count);
            }
            m_actual = actual;
            m_error = error;
            m_total = total;

            // Once sub-tasks are running, this task's own counts no longer decide anything; the
            // head sub-task checks its own status instead.
            if (m_handlingInternalTasks)
            {
                if (InternalTasks.TryPeek(out IoTask task))
                {
                    task.CheckIOStatus();
                }
                return;
            }

            // All loaded means own success, for example total 4 and actual 4; with actual 3 and
            // error 1 the next branch records failure, and with a pending control neither branch
            // matches and the task keeps waiting. With no non-slave controls, 0 equals 0 and the
            // task succeeds at once. Queued sub-tasks run before the task finishes.
            if (actual == total)
            {
                TaskResultState = TaskResult.success;
                if ((m_internalTasks != null) && (m_internalTasks.Count > 0))
                {
                    HandleNextInternalTask();
                    return;
                }
                SetTaskState(TaskState.Finished | TaskState.OperationSuccess);
            }
            else if (actual + error == total)
            {
                TaskResultState = TaskResult.failure;
                if ((m_internalTasks != null) && (m_internalTasks.Count > 0))
                {
                    HandleNextInternalTask();
                    return;
                }
                SetTaskState(TaskState.Finished | TaskState.OperationFailed);
            }
        }

        public override bool Equals(object obj)
		{
			bool result;
			// Beyond the base check, two IoTasks are equal when every priority of this task exists
			// in the other with the same control set; priorities only in the other task are not
			// compared, and if either control map is null they count as equal.
			if (!base.Equals(obj))
			{
				result = false;
			}
			else
			{
				IoTask ioTask = obj as IoTask;
				if (!(obj is IoTask))
				{
					result = false;
				}
				else
				{
					lock (m_controls)
					{
						if (ioTask.m_controls != null && m_controls != null)
						{
							foreach (int current in m_controls.Keys)
							{
								if (!ioTask.m_controls.Keys.Contains(current))
								{
									return false;
								}
								List<IDynControl> collection = null;
								List<IDynControl> collection2 = null;
								if (m_controls.TryGetValue(current, out collection) && ioTask.m_controls.TryGetValue(current, out collection2))
								{
									if (collection.Count != collection2.Count)
									{
										return false;
									}
									// Except compares as sets, so duplicates are ignored; the
									// count check above tells apart lists of equal content but
									// different length.
									if (collection.Except(collection2).Any<IDynControl>() || collection2.Except(collection).Any<IDynControl>())
									{
										return false;
									}
								}
							}
							return true;
						}
					}
					result = true;
				}
			}
			return result;
		}

        public override int GetHashCode()
        {
            return base.GetHashCode() + m_controls.GetHashCode();
        }

        /// <summary>
        /// Clears the callbacks, then unsubscribes, cancels and disposes each queued sub-task so
        /// its finish starts nothing, and empties the queue, the control lists and the result map
        /// before base disposal.
        /// </summary>
        public override void Dispose()
        {
            BeforeRunTask = null;
            AfterRunTask = null;
            OnDone = null;
            if (m_internalTasks != null)
            {
                var taskArray = m_internalTasks.ToArray();
                foreach (var t in taskArray)
                {
                    t.TaskStateChanged -= OnInternalTaskStateChanged;
                    t.Cancel();
                    t.Dispose();
                }
                while (m_internalTasks.TryDequeue(out _)) ;
            }

            if (m_controls != null)
            {
                lock (m_controls)
                {
                    ClearControlList(m_controls);
                }
            }

            if (InternalTasksResults != null)
            {
                InternalTasksResults.Clear();
            }
            base.Dispose();
        }
	}
}
