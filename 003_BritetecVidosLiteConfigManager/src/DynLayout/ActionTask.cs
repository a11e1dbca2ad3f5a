/*
 * Wraps a delegate as a task of a tab page and runs it synchronously in StartTask. Success or an
 * exception is mapped to the task's outcome flags, and Finished is appended afterwards. When a
 * linked save task is given, a successful run sets that task's reset flag and feeds the page's
 * changed controls into it. A failure instead copies the exception message into the save task and
 * marks it finished and canceled.
 */
using System;
using System.Threading;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	/// <summary>
	/// ActionTask - execute Action
	/// </summary>
	public class ActionTask : TaskBase
    {
        public bool ContainsSave = false;
		private SaveIoTask m_saveTask;

        public Action Action;
        public Exception Exception;

        public SemaphoreSlim Semaphore = null;

		public ActionTask(LogicDynTabPage tabPage, Action action, bool containsSave = false, SaveIoTask saveTask = null) : base(tabPage)
		{
			m_taskType = TaskType.Action;
            Action = action;
			m_saveTask = saveTask;
            ContainsSave = containsSave;
        }

		public override void StartTask()
		{
            if (Action != null)
            {
                try
                {
                    Action.Invoke();
                    if (m_saveTask != null)
                    {
                        // IsFinished is read after the delegate has run, so a delegate that ended
                        // this task leaves the save task with no reset and no changed controls.
                        m_saveTask.NeedReset = IsFinished ? false : m_tabPage.NeedReset();
                        if (!IsFinished)
                        {
                            m_tabPage.AddChangedControlsToTask(m_saveTask);
                        }
                    }
                    SetTaskState(TaskState.OperationSuccess);
                }
                catch (Exception e)
                {
                    Exception = e;
                    if (m_saveTask != null)
                    {
                        m_saveTask.ErrorMessage = e.Message;
                        // The save task is marked Canceled here, so its StartTask, which checks
                        // that flag first, only appends Finished and OperationFailed and saves
                        // nothing.
                        m_saveTask.SetTaskState(TaskState.Finished | TaskState.Canceled);
                    }
                    SetTaskState(TaskState.OperationFailed);
                }
                finally
                {
                    // Finished is appended rather than set, so the success or failure flag set in
                    // the try or catch is kept.
                    AppendTaskState(TaskState.Finished);
                }
            }
            else
            {
                // With no delegate the task ends as Finished without any success or failure flag.
                SetTaskState(TaskState.Finished);
            }
        }

        public override bool Equals(object obj)
        {
            bool b = base.Equals(obj);
            if (b && obj is ActionTask)
            {
                // Two ActionTasks are equal only when the base comparison passes and their task
                // IDs match; other objects fall back to the base result.
                return (obj as ActionTask).TaskID == TaskID;
            }
            else
            {
                return b;
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

	}
}
