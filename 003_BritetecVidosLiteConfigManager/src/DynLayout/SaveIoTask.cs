/*
 * Saves a tab page's changed values, either in simple mode or in full mode. Simple mode writes
 * every non-slave control at once. Full mode first validates the page, refuses when a device
 * restart would be needed and disables the page control. It then runs each control's OnSave script
 * from the highest read priority down, then the group OnSave scripts, and writes only if none of
 * them cancelled. Each reply runs the control's OnValuesSavedCtrl script before the base counting.
 * LoadIoTask is the read side: group OnLoad scripts, then value loads, then the same waiting for
 * replies.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    //SaveIoTask is used to save values to resource providers. 
    //It iterates over ControlGroups, validates, executes OnSave scripts and saves all changed control values to resource providers.
    public class SaveIoTask : IoTask
    {
        public string ErrorMessage
        {
            get
            {
                return m_errorMessage;
            }
            set
            {
                m_errorMessage = value;
            }
        }
        public bool NeedReset
        {
            get
            {
                return m_needReset;
            }
            set
            {
                m_needReset = value;
            }
        }
        /// <summary>
        /// A simple-mode save does not ask for a reload afterwards.
        /// </summary>
        public bool ReloadAfterSave { get { return !m_simpleMode; } }

        public static string tr(string text)
        {
            return Britetec.Translator.Translate("DynTabPage", text);
        }

        /// <summary>
        /// Filled with the reason when validation, the restart check, a script or a closed page
        /// cancels the save; ActionTask also writes it when its delegate throws.
        /// </summary>
        private string m_errorMessage = "";
        private bool m_needReset = false;
        private bool m_simpleMode = false;
        public SaveIoTask(LogicDynTabPage tabPage, bool needReset, bool simpleMode = false) : base(tabPage)
        {
            m_needReset = needReset;
            m_taskType = TaskType.SaveValues;
            m_simpleMode = simpleMode;
        }

        internal override void IOSuccess(IDynControl idc)
        {
            // The saved-values script runs only for this task's own replies while it is still
            // active; once sub-tasks run, the reply is only forwarded by the base method.
            if (!m_handlingInternalTasks && !IsFinished)
            {
                idc.ExecuteScript(Methods.OnValuesSavedCtrl, new object[] { ConfigXmlLibBase.Status.Success });
            }
            base.IOSuccess(idc);
        }

        internal override void IOError(IDynControl idc)
        {
            if (!m_handlingInternalTasks && !IsFinished)
            {
                idc.ExecuteScript(Methods.OnValuesSavedCtrl, new object[] { ConfigXmlLibBase.Status.Error });
            }
            base.IOError(idc);
        }

        internal override void CheckIOStatus()
        {
            if (!m_taskState.HasFlag(TaskState.WaitingForResp))
            {
                return;
            }

            // If the page has shut down while the task waits, the save ends as canceled with a
            // message instead of counting replies.
            if (!IsFinished && m_tabPage.m_shutdown)
            {
                m_errorMessage = tr("Configuration page does not exist");
                SetTaskState(TaskState.Finished | TaskState.Canceled);
                return;
            }

            base.CheckIOStatus();
        }

        /// <summary>
        /// Walks a descending-priority copy of the controls twice: first to log the IDs of
        /// non-slave controls that belong to a group, then to call SaveValues on each non-slave
        /// control, stopping as soon as the task is finished.
        /// </summary>
        private void SimpleSave()
        {
            Dictionary<IDynControlGroup, int> groupsDict = new Dictionary<IDynControlGroup, int>();
            SortedList<int, List<IDynControl>> list = CopyControlList(true);
            var changedControls = new List<string>();
            foreach (var kl in list.Values)
            {
                foreach (var c in kl.Where(c => !c.IsCmSlave))
                {
                    if (c.ParentControl != null && c.ParentControl is IDynControlGroup)
                    {
                        if (!groupsDict.ContainsKey(c.ParentControl as IDynControlGroup))
                        {
                            groupsDict.Add(c.ParentControl as IDynControlGroup, 1);
                        }
                        else
                        {
                            groupsDict[c.ParentControl as IDynControlGroup]++;
                        }
                        // Only controls inside a group are listed in the log; ungrouped non-slave
                        // controls are still saved below.
                        changedControls.Add(c.Info.AbsoluteCID);
                    }
                }
            }
            if (CmLog.Active.HasFlag(LoggingCategory.DynLayout))
            {
                CmLog.Log(LoggingCategory.DynLayout, TaskInfo + string.Format("Values to save: {0}", string.Join(" ", changedControls)));
            }
            if (TaskState.HasFlag(TaskState.Finished))
            {
                return;
            }

            SetTaskState(TaskState.SendingReq);

            foreach (var kl in list.Values)
            {
                if (TaskState.HasFlag(TaskState.Finished))
                {
                    break;
                }
                foreach (var c in kl.Where(c => !c.IsCmSlave))
                {
                    if (TaskState.HasFlag(TaskState.Finished))
                    {
                        break;
                    }
                    c.SaveValues();
                }
            }
            
            ClearControlList(list);

            // The flush sends the queued writes; the time-to-live timer is refreshed with the page
            // session only while the task is still running.
            m_tabPage.IResourceView.ProtocolManagerCollection.FlushAll();

            if (!IsFinished)
            {
                UpdateTimeToLiveTimer(m_tabPage.m_sessionID);
            }
        }

        /// <summary>
        /// A null result does not count as cancelled; only an aborted run with AbortSave or a
        /// failed run caused by a config service exception stops the save.
        /// </summary>
        private bool SaveCancelled(ExecuteGeneratedMethodResult result)
        {
            if (result == null)
            {
                return false;
            }
            if (result.Status == ExecuteGeneratedMethodResult.StatusEn.Aborted && result.Details == ExecuteGeneratedMethodResult.DetailsEn.AbortSave)
            {
                return true;
            }
            if (result.Status == ExecuteGeneratedMethodResult.StatusEn.Failed && result.Details == ExecuteGeneratedMethodResult.DetailsEn.ConfigServiceException)
            {
                return true;
            }
            return false;
        }

        public override void StartTask()
        {
            // Each save that is not already finished starts a new page session, which SimpleSave
            // later uses for the time-to-live timer.
            if (!IsFinished)
            {
                m_tabPage.SetNewSessionID();
            }

            // A task canceled before it starts, for example by a failing ActionTask, only gains
            // Finished and OperationFailed here.
            if (m_taskState.HasFlag(TaskState.Canceled))
            {
                AppendTaskState(TaskState.Finished | TaskState.OperationFailed);
                return;
            }

            // Simple mode skips validation, the restart check and all OnSave scripts.
            if (m_simpleMode)
            {
                SimpleSave();
                SetTaskState(TaskState.WaitingForResp); // IoTasks handles manage the WaitingForResp state while onvif & rs232 services doesn't.
                CheckIOStatus();
                return;
            }

            if (!IsFinished)
            {
                // A validation failure leaves its message in m_errorMessage through the out
                // parameter.
                if (!m_tabPage.ValuesValid(out m_errorMessage))
                {
                    SetTaskState(TaskState.Finished | TaskState.Canceled);
                    return;
                }
            }

            if (m_needReset && !IsFinished)
            {
                if (m_tabPage.RestartOfDevicesRequired())
                {
                    m_errorMessage = FormsDynTabPage.InfoText.NeedReboot;
                    SetTaskState(TaskState.Finished | TaskState.Canceled);
                    return;
                }
            }

            if (!IsFinished)
            {
                m_tabPage.DynTabControl.Enabled = false;
            }

            Britetec.Util.Logger.LogInfo("Save values.");

            ExecuteGeneratedMethodResult res = null;

            // The control lists are emptied and rebuilt from the page's changed controls, so
            // whatever was added before the start is replaced.
            foreach (var kvl in m_controls.Values)
            {
                kvl.Clear();
            }
            m_controls.Clear();

            if (!IsFinished)
            {
                m_tabPage.AddChangedControlsToTask(this);
            }

            var list = CopyControlList(true);
            // Runs the per-control OnSave scripts. A cancel stops the remaining priorities as
            // well, and res keeps the cancel result, so the group scripts are skipped.
            foreach (var kl in list.Values)
            {
                foreach (var c in kl)
                {
                    if (IsFinished)
                    {
                        // After the task is finished, res is reset to null, so a stale cancel
                        // result cannot stop the loop; the remaining controls are passed without
                        // running their scripts.
                        res = null;
                    }
                    else
                    {
                        res = c.ExecuteScript(Methods.OnSave);
                    }
                    if (SaveCancelled(res))
                    {
                        break;
                    }
                }
                if (SaveCancelled(res))
                {
                    break;
                }
            }
            ClearControlList(list);

            if (!SaveCancelled(res))
            {
                if (IsFinished)
                {
                    res = null;
                }
                else
                {
                    // The group OnSave scripts run once for all page groups, and their result can
                    // also cancel the save.
                    res = m_tabPage.ExecConfigXmlLibMethodInGroups(m_tabPage.ControlGroups, Methods.OnSave);
                }
            }

            if (!IsFinished)
            {
                // Changed controls are added again after the scripts ran; AddControl skips any
                // control already listed under its priority.
                m_tabPage.AddChangedControlsToTask(this);
            }
            SetTaskState(TaskState.Inited);
            if (SaveCancelled(res))
            {
                if (!IsFinished)
                {
                    m_tabPage.DynTabControl.Enabled = true;
                }
                // An empty script message falls back to a translated default text.
                m_errorMessage = (String.IsNullOrEmpty(res.ExceptionMessage)) ? tr("Saving canceled by CM script") : res.ExceptionMessage;
                SetTaskState(TaskState.Finished | TaskState.Canceled);
                return;
            }

            if (TaskState.HasFlag(TaskState.Finished))
            {
                return;
            }

            SetTaskState(TaskState.SendingReq);

            SimpleSave();

            // SimpleSave stops early when the task becomes finished, and then no waiting state is
            // entered.
            if (TaskState.HasFlag(TaskState.Finished))
            {
                return;
            }
            SetTaskState(TaskState.WaitingForResp); // IoTasks handles manage the WaitingForResp state while onvif & rs232 services doesn't.
            CheckIOStatus();
        }
    }

    // LoadTask is used to load values from resource providers. 
    // For all Main controls (controls that build page's layout) it executes OnLoad scripts and loads values from their resource providers.
    public class LoadIoTask : IoTask
    {
        /// <summary>
        /// Only TopLevel load tasks start a new page session in StartTask.
        /// </summary>
        public enum TaskMode
        {
            Other, 
            TopLevel
        }

        protected TaskMode m_taskMode = TaskMode.Other;

        /// <summary>
        /// Control whose change led to this load; HasInternalTaskForIndexcontrol compares it by
        /// reference.
        /// </summary>
        internal IDynControl Trigger;

        public LoadIoTask(LogicDynTabPage tabPage, TaskMode taskMode) : base(tabPage)
        {
            m_taskMode = taskMode;
            m_taskType = TaskType.LoadValues;
        }

        /// <summary>
        /// True when a queued LoadIoTask that is not yet finished has this control as its trigger;
        /// finished sub-tasks are ignored.
        /// </summary>
        internal bool HasInternalTaskForIndexcontrol(IDynControl idc)
        {
            if (m_internalTasks == null)
            {
                return false;
            }
            foreach (var t in m_internalTasks.ToArray().Where(t => !t.State.HasFlag(TaskState.Finished)))
            {
                var loadTask = t as LoadIoTask;
                if (loadTask != null)
                {
                    if (loadTask.Trigger == idc)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void LoadValue(List<IDynControl> dynControls)
        {
            if (IsFinished)
            {
                return; // nie można odpytać o wartości - task przedwczesnie skończony
            }
            // Each group's OnLoad script runs once before any value is loaded; the set keeps a
            // group with several controls from running its script twice.
            HashSet<IDynControlGroup> groups = new HashSet<IDynControlGroup>();
            foreach (IDynControl c in dynControls.Where(c => !c.IsCmSlave))
            {
                if (IsFinished)
                {
                    break;
                }

                IDynControlGroup group = c.ParentControl as IDynControlGroup;
                if (group != null)
                {
                    if (!groups.Contains(group))
                    {
                        ((IDynControl)group).ExecuteScript(Methods.OnLoad);
                        groups.Add(group);
                    }
                }
            }

            // Slave controls are skipped for the group scripts but still get LoadValues here.
            foreach (var c in dynControls)
            {
                if (IsFinished)
                {
                    return; // nie można odpytać o wartości - task przedwczesnie skończony
                }
                c.LoadValues();
            }
            if (!IsFinished)
            {
                m_tabPage.IResourceView.ProtocolManagerCollection.FlushAll();
                UpdateTimeToLiveTimer(m_tabPage.SessionID);
            }
        }

        /// <summary>
        /// Takes a flat snapshot of the controls in ascending read priority, loads them, then waits
        /// for replies; the return value of BeforeRunTask is ignored.
        /// </summary>
        public override void StartTask()
        {
            if (m_taskMode == TaskMode.TopLevel)
            {
                if (!IsFinished)
                {
                    m_tabPage.SetNewSessionID();
                }
            }

            if (BeforeRunTask != null)
            {
                BeforeRunTask();
            }
            if (!IsFinished)
            {
                Britetec.VidosLite.ConfigManager.Utility.PerformanceDebugLogger.Log("[ " + m_tabPage.SessionID.ToString() + " ] DynTabPage.LoadValues " + (IsFinished ? " finished task" : m_tabPage.IResourceView.Resource.ToString() + " load task sending requests begin"), PerformanceDebugLogger.PerformanceLoggerSource.Other);
            }

            List<IDynControl> controls = new List<IDynControl>();
            // Ascending order here, unlike the descending order used when saving.
            SortedList<int, List<IDynControl>> list = CopyControlList(false);
            foreach (KeyValuePair<int, List<IDynControl>> kv in list)
            {
                foreach (IDynControl c in kv.Value)
                {
                    controls.Add(c);
                }
            }
            ClearControlList(list);

            if (CmLog.Active.HasFlag(LoggingCategory.System))
            {
                CmLog.Log(LoggingCategory.System, TaskInfo + string.Join(", ", controls.Select(c => c.Info.AbsoluteCID)));
            }

            // With no controls nothing is sent, and CheckIOStatus then finds 0 of 0 loaded, so the
            // task succeeds at once unless sub-tasks are queued.
            if (controls.Count != 0)
            {
                LoadValue(controls);
            }

            if (!IsFinished)
            {
                Britetec.VidosLite.ConfigManager.Utility.PerformanceDebugLogger.Log("[ " + m_tabPage.SessionID.ToString() + " ] DynTabPage.LoadValues " + (IsFinished ? " finished task" : m_tabPage.IResourceView.Resource.ToString() + " load task sending requests end"), PerformanceDebugLogger.PerformanceLoggerSource.Other);
            }
            if (AfterRunTask != null)
            {
                AfterRunTask();
            }

            SetTaskState(TaskState.WaitingForResp); // IoTasks handles manage the WaitingForResp state while onvif & rs232 services doesn't.
            CheckIOStatus();
        }
    }
}
