/*
 * Tracks and drives formatting of the LUNs of one iSCSI target and keeps each LunItem's state,
 * size and progress current. Activate binds the instance to a target IP, target id and LUN
 * dictionary; when it becomes active, it subscribes to job information events and enables a
 * one-second timer that polls for jobs. State arrives from three sources: job lists
 * (OnJobInfoReceived), format status pushed by SystemDataServerClient, and span status read per
 * LUN (ReadSpanFormatStatus to OnValueResponse). Handlers raised off the UI thread re-post
 * themselves through the parent control's Sync. OnApplyChanges saves changed LUN types and sends
 * format requests over RCP. Shutdown detaches everything and may be called more than once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Britetec;
using Britetec.RcpPlus;
using Britetec.SystemData;
using Britetec.Util;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using static Ixdalin.StoreManagerUI.Storage.VrmDb;
using Timer = System.Timers.Timer;

namespace Ixdalin.StoreManagerUI.Storage
{
    public class LunFormatting
    {
        public delegate void FormatFinishedEvent(DiskNode disk);

        private const OpCode FormatStartOpCode = RcppOpCodes.CONF_FORMAT_FS_SPAN_w;
        private const OpCode FormatSpanStatusOpCode = RcppOpCodes.CONF_FORMAT_FS_SPAN_r;
        /// <summary>
        /// Written as a 16-bit value at offset 6 of the format request.
        /// </summary>
        private const ushort DefaultSpanSize = 30000;
        /// <summary>
        /// Written as a 32-bit value at offset 8 of the format request.
        /// </summary>
        private const uint DefaultForcedFlag = 1000u;

        /// <summary>
        /// True while the last Activate call got a non-null IP; span reads and their responses are
        /// ignored while false.
        /// </summary>
        private bool m_active;
        /// <summary>
        /// Keyed by LUN id string, matched against FormatStatus.LunID and the last part of a job's
        /// LunKey.
        /// </summary>
        private Dictionary<string, LunItem> m_lunItems;
        private JobInformation m_jobInfo;
        private SystemDeviceResourceView m_systemDeviceResourceView;
        private string m_iscsiID;
        private string m_targetID;
        private bool m_shutdown;
        private Timer m_jobInfoTimer;
        /// <summary>
        /// Set on every activation and cleared after the first job list is handled; it makes that
        /// first list trigger span reads.
        /// </summary>
        private bool m_firstTimeActivated;
        private IDynControl m_control;

        /// <summary>
        /// IP, target and items are replaced on every call, but events and the timer are switched
        /// only when the active state changes, so repeated calls in the same state never subscribe
        /// twice. A null IP deactivates, and null items become an empty dictionary.
        /// </summary>
        public void Activate(string iscsiIP, string targetID, Dictionary<string, LunItem> lunItems)
        {
            m_iscsiID = iscsiIP;
            m_targetID = targetID;
            m_lunItems = lunItems ?? new Dictionary<string, LunItem>();

            bool active = iscsiIP != null;
            if (active != m_active)
            {
                m_active = active;
                // After Shutdown m_jobInfo is null, so later activations change no subscriptions.
                if (m_jobInfo != null)
                {
                    if (active)
                    {
                        m_firstTimeActivated = true;
                        m_jobInfo.JobInfoReceived += OnJobInfoReceived;
                        m_jobInfo.JobInfoError += OnJobInfoError;
                        m_jobInfoTimer.Elapsed += OnTimer;
                        m_jobInfoTimer.Enabled = true;
                    }
                    else
                    {
                        m_jobInfo.JobInfoReceived -= OnJobInfoReceived;
                        m_jobInfo.JobInfoError -= OnJobInfoError;
                        m_jobInfoTimer.Elapsed -= OnTimer;
                        m_jobInfoTimer.Enabled = false;
                    }
                }
            }
        }
        private static String tr(String text)
        {
            return Translator.Translate("TargetEditorCtrl", text);
        }
        /// <summary>
        /// Subscribes to the static ReceivedFormatStatus event right away, whatever the activation
        /// state, so the static event keeps this instance reachable until Shutdown. The timer
        /// starts disabled and gets its handler only in Activate.
        /// </summary>
        public LunFormatting(SystemDeviceResourceView resourceView, IDynControl ctrl)
        {
            m_systemDeviceResourceView = resourceView;
            m_control = ctrl;
            m_jobInfo = new JobInformation();
            m_jobInfoTimer = new Timer();
            m_jobInfoTimer.Interval = 1000;
            SystemDataServerClient.ReceivedFormatStatus += SystemDataServerClient_ReceivedFormatStatus;
        }
        public void Shutdown()
        {
            // The m_shutdown flag makes repeated calls return at once.
            if (m_shutdown)
                return;
            m_shutdown = true;
            if (m_jobInfo != null)
            {
                // The timer is stopped and unhooked before disposal, so OnTimer is not started
                // again.
                m_jobInfoTimer.Enabled = false;
                m_jobInfoTimer.Elapsed -= OnTimer;
                m_jobInfoTimer.Dispose();
                m_jobInfoTimer = null;
            }
            if (m_jobInfo != null)
            {
                m_jobInfo.JobInfoReceived -= OnJobInfoReceived;
                m_jobInfo.JobInfoError -= OnJobInfoError;
            }
            m_jobInfo = null;
            SystemDataServerClient.ReceivedFormatStatus -= SystemDataServerClient_ReceivedFormatStatus;
            if (m_lunItems != null)
            {
                m_lunItems.Clear();
            }
            m_lunItems = null;
            m_systemDeviceResourceView = null;
        }

        /// <summary>
        /// Builds a 12-byte request. Bytes 0-3 hold the target IP and byte 4 the first byte of the
        /// iSCSI id. Byte 5 holds the first byte of the LUN id, bytes 6-7 the span size and bytes
        /// 8-11 the forced flag. On little-endian hosts BitConverter puts the low byte first, so
        /// lunId "3" puts 0x03 in byte 5. It throws when the device has no RCP client.
        /// </summary>
        public void StartFormating(LunConfigTask task)
        {
            RcpClient client = (m_systemDeviceResourceView.CurrentISystemConfig.Device as RcppDevice).Client;
            if (client == null)
            {
                throw new Exception("Failed to start formating process.");
            }
            RcpOutputStream body = new RcpOutputStream();
            byte[] data = new byte[12];
            ConvertArray.Copy(ref data, 0, 4, ConvertArray.ToUInt32Arr(NetUtil.GetIpAddressInt(task.ip)));
            byte[] arr = BitConverter.GetBytes(Convert.ToUInt32(task.iscisId));
            Array.Copy(arr, 0, data, 4, 1);
            arr = BitConverter.GetBytes(Convert.ToUInt32(task.lunId));
            Array.Copy(arr, 0, data, 5, 1);

            ConvertArray.Copy(ref data, 6, 2, ConvertArray.ToUInt16Arr(DefaultSpanSize));
            ConvertArray.Copy(ref data, 8, 4, ConvertArray.ToUInt32Arr(DefaultForcedFlag));
            body.write(data, 0, data.Length);
            // The task is passed as callback state, so cbFormatStart can update task.view; the
            // request times out after 10000 ms.
            client.sendRequest(10000, FormatStartOpCode, body, new RcpCallback(cbFormatStart), task);
            Logger.Log("StorageResourceFormatLun", "StartFormating: lun: " + task.lunId);
        }
        private void cbFormatStart(object obj, RcpHeader hdr, RcpInputStream ris)
        {
            LunConfigTask task = obj as LunConfigTask;
            // A non-zero status clears the view's Format flag and shows the decoded error. Action
            // 1 marks the LUN QUEUED, and any other reply leaves it unchanged.
            if (hdr.status != 0)
            {
                Logger.Log("StorageResourceFormatLun", "cbFormatStart: Error: " + Convert.ToString(hdr.status, 16));
                task.view.Format = false;
                task.view.SetError(LunItem.LunState.ERROR, JobInformation.ErrorCodeToString((JobInformation.ErrorCode)hdr.status));
            }
            else if (hdr.action == 1)
            {
                Logger.Log("StorageResourceFormatLun", "cbFormatStart: lun: " + task.lunId);
                task.view.State = LunItem.LunState.QUEUED;
            }
        }
        private void SystemDataServerClient_ReceivedFormatStatus(FormatStatus s)
        {
            // This event may be raised on any thread, so the handler posts itself to the UI thread
            // and returns; the posted call then does the real work.
            if (m_control.Info.IDynParentControl.Sync.InvokeRequired)
            {
                m_control.Info.IDynParentControl.Sync.BeginInvoke(
                       new Action<FormatStatus>(SystemDataServerClient_ReceivedFormatStatus),
                      new object[] { s });
                return;
            }
            // Only status for the bound IP and target, and for a known LUN, is used.
            if ((s.IP != m_iscsiID) || (s.TargetID != m_targetID))
                return;
            LunItem lunItem;
            if (m_lunItems.TryGetValue(s.LunID, out lunItem) == false)
                return;
            switch (s.Status)
            {
                case Format_Status.HD_FORMAT_STATUS_RUNNING:
                    // Logs only on the transition into FORMATTING, not on each repeated progress
                    // report.
                    if (lunItem.State != LunItem.LunState.FORMATTING)
                    {
                        lunItem.State = LunItem.LunState.FORMATTING;
                        Logger.Log("StorageResourceFormatLun", "Received format-progress-info: HD_FORMAT_STATUS_RUNNING: lun: " + s.LunID + " Progress: " + s.Progress);
                    }
                    break;
                case Format_Status.HD_FORMAT_STATUS_FINISHED:
                    // Only the finish of the clear-span-header step counts. The retry flag lets
                    // the span read that follows try once more if it gets an error or size 0, and
                    // that read fetches the new span size.
                    if (s.Step == Format_Step.HD_STEP_CLEAR_SPAN_HEADER)
                    {
                        if (lunItem.State != LunItem.LunState.UNKNOWN)
                        {
                            lunItem.RetryConfFormatFsSpan = true;
                            this.ReadSpanFormatStatus(new LunItem[] { lunItem }.ToList());
                            lunItem.Done();
                            Logger.Log("StorageResourceFormatLun", "Received format-progress-info: HD_FORMAT_STATUS_FINISHED: lun:" + s.LunID);
                        }
                    }
                    break;
                case Format_Status.HD_FORMAT_STATUS_FAILED:
                    // The error is set and logged only once per failure.
                    if (lunItem.State != LunItem.LunState.ERROR)
                    {
                        lunItem.SetError(LunItem.LunState.ERROR, Translator.Translate("TargetEditorCtrl", "Formatting failed"));
                        Logger.Log("StorageResourceFormatLun", "Received format-progress-info: HD_FORMAT_STATUS_FAILED: lun: " + s.LunID);
                    }
                    break;
            }
            // Applied for every status when in range: progress 42 calls SetProgress(42), and -1 is
            // ignored.
            if ((s.Progress >= 0) && (s.Progress <= 100))
            {
                lunItem.SetProgress(s.Progress);
            }
        }
        /// <summary>
        /// Returns a blank placeholder for unknown ids, so callers can call GetTask or Done without
        /// a null check.
        /// </summary>
        private LunItem GetLunItem(string id)
        {
            LunItem item = null;
            if (m_lunItems.TryGetValue(id, out item))
                return item;
            return new LunItem("", "", "", "");
        }
        /// <summary>
        /// System.Timers.Timer raises this on a thread-pool thread; results come back through the
        /// JobInfoReceived or JobInfoError events.
        /// </summary>
        private void OnTimer(object sender, ElapsedEventArgs args)
        {
            if (m_jobInfoTimer == null || m_jobInfo == null)
                return;
            m_jobInfo.RequestJobInfo(1);
        }
        /// <summary>
        /// True if any LUN has a pending task with format set; each item is looked up again by its
        /// own ID.
        /// </summary>
        public bool FormattingRequired()
        {
            lock (this)
            {
                foreach (KeyValuePair<string, LunItem> di in m_lunItems)
                {
                    LunConfigTask task = GetLunItem(di.Value.ID).GetTask();
                    if (task != null && task.format)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Does nothing once shut down, while inactive, for an empty list, or without a current
        /// system configuration.
        /// </summary>
        private void ReadSpanFormatStatus(List<LunItem> luns)
        {
            if (m_shutdown)
                return;
            if (!m_active)
                return;
            if (luns.Count == 0)
                return;
            ISystemConfig sc = m_systemDeviceResourceView.CurrentISystemConfig;
            if (sc == null)
                return;
            foreach (LunItem luni in luns)
            {
                byte[] data = new byte[12];
                // The request holds the 4-byte target IP, the target id byte and the LUN id byte.
                // Convert.ToByte throws for non-numeric ids or values outside 0-255.
                ConvertArray.ToUInt32Arr(NetUtil.GetIpAddressInt(m_iscsiID)).CopyTo(data, 0);
                data[4] = Convert.ToByte(m_targetID);
                data[5] = Convert.ToByte(luni.ID);
                // Each read is tagged with its LunItem, and the response is delivered to
                // OnValueResponse through the UI Sync.
                ValueOptions valueOptions =
                    new ValueOptions(m_control.Info.IDynParentControl.Sync, OnValueResponse,
                                     luni);
                valueOptions.ReadTimeout = 10000;
                sc.Device.ReadDeviceValue(
                    FormatSpanStatusOpCode,
                    (ushort)0,
                    data,
                    RcppDataType.POctet,
                    valueOptions);
            }
        }

        /// <summary>
        /// When job information fails, it falls back to reading span status for every LUN.
        /// </summary>
        private void OnJobInfoError()
        {
            lock (this)
            {
                ReadSpanFormatStatus(m_lunItems.Values.ToList());
            }
        }

        void OnValueResponse(string id, object val, ValueOptions vo)
        {
            if (m_shutdown)
                return;
            if (!m_active)
                return;
            LunItem luni = vo.Tag as LunItem;

            // The retry flag is consumed here, so a retried read runs without it and at most one
            // retry follows each finished format.
            bool retrySpanRead = luni.RetryConfFormatFsSpan;
            luni.RetryConfFormatFsSpan = false;

            // A status of 7 marks the LUN UNFORMATED and bypasses the span parse.
            if (vo.Status == 7)
            {
                luni.State = LunItem.LunState.UNFORMATED;
            }
            else if (vo.Error || (val == null))
            {
                // During a retry a failed read is not shown as an error; the read is simply
                // repeated below.
                if (!retrySpanRead)
                {
                    luni.SetError(LunItem.LunState.ERROR, StorageStatus.GetErrorString((StorageStatus.Error)(byte)vo.Status, -1));
                }
            }
            else
            {
                FsSpanReader.FsSpan span = FsSpanReader.FsSpan.FromByteArray((byte[])val);
                if (span.error == StorageStatus.Error.NO_ERROR)
                {
                    // Without retry any valid span is accepted. During retry a size of 0 is not
                    // accepted: the first read after a finished format gets size 0, so another
                    // read is scheduled, and that read takes the size as shown.
                    if (!retrySpanRead || span.Size != 0)
                    {
                        luni.Size = StorageList.StorageDescriptor.MegaBytesToString(span.Size);
                        // A locked item keeps its state but still gets the new size.
                        if (!luni.Locked)
                            luni.State = LunItem.LunState.READY;
                        retrySpanRead = false;
                    }
                }
                else
                {
                    luni.SetError(LunItem.LunState.ERROR, StorageStatus.GetErrorString(span.error, -1));
                    retrySpanRead = false;
                }
            }

            if (retrySpanRead)
            {
                // Waits one second on a thread-pool continuation before reading again; the
                // response still arrives through the UI Sync.
                System.Threading.Tasks.Task.Delay(1000).ContinueWith((t) =>
                {
                    ReadSpanFormatStatus(new List<LunItem>() { luni });
                });
            }
        }

        private void OnJobInfoReceived(IEnumerable<JobInformation.IJob> jobs, OpCode opcode)
        {
            // Checked before marshalling, so events raised after deactivation or shutdown are
            // ignored.
            if (!m_active || m_shutdown)
                return;

            if (m_control.Info.IDynParentControl.Sync.InvokeRequired)
            {
                m_control.Info.IDynParentControl.Sync.BeginInvoke(
                       new Action<IEnumerable<JobInformation.IJob>, OpCode>(OnJobInfoReceived),
                      new object[] { jobs, opcode });
                return;
            }

            List<LunItem> needToResetList = new List<LunItem>();

            foreach (var di in m_lunItems)
            {
                // Jobs are matched case-insensitively on "<ip>_<target>_<lun>", e.g. target 1 and
                // LUN 3 give "<ip>_1_3". Add-format-job errors and jobs with detailed error code
                // 24 are excluded.
                string lunKey = m_iscsiID + "_" + m_targetID + "_" + di.Key;
                IEnumerable<JobInformation.IJob> jobsThisLun = jobs.Where(j => j.LunKey.Equals(lunKey, StringComparison.OrdinalIgnoreCase) &&
                                                                               j.ErrorCode != JobInformation.ErrorCode.ErrorAddFormatJob &&
                                                                               j.DetailedErrorCode != 24);
                // The newest job wins: highest JobID for Job lists, latest LastExecutionTime for
                // JobV3. Any other opcode keeps the original order and takes the first match.
                if (opcode == JobInformation.Job.OpCode)
                {
                    jobsThisLun = jobsThisLun.OrderByDescending(j => j.JobID);
                }
                else if (opcode == JobInformation.JobV3.OpCode)
                {
                    jobsThisLun = jobsThisLun.OrderByDescending(j => j.LastExecutionTime);
                }
                JobInformation.IJob job = jobsThisLun.DefaultIfEmpty(null).First();
                LunItem li = di.Value;
                if (job != null)
                {
                    switch (job.Status)
                    {
                        // Only Active and Pending change the state; Error and Finished leave the
                        // LUN as it is.
                        case JobInformation.JobStatus.Active:
                            li.State = LunItem.LunState.FORMATTING;
                            li.SetProgress(job.Progress);
                            break;
                        case JobInformation.JobStatus.Error:
                            break;
                        case JobInformation.JobStatus.Finished:
                            break;
                        case JobInformation.JobStatus.Pending:
                            li.State = LunItem.LunState.QUEUED;
                            break;
                    }
                }

                // On the first job list after activation, every LUN without an active job is
                // queued for a span read to refresh its size and state.
                if (m_firstTimeActivated)
                {
                    if (!needToResetList.Contains(li))
                    {
                        if ((job == null) || (job.Status != JobInformation.JobStatus.Active))
                        {
                            needToResetList.Add(li);
                        }
                    }
                }
            }
            m_firstTimeActivated = false;
            this.ReadSpanFormatStatus(needToResetList);
        }
        public void OnApplyChanges(object sender, EventArgs e)
        {
            // The configuration id comes from the sender when it is an IDynControl; with any other
            // sender it stays empty, and the first LUN with a task throws.
            string iscsId = "";
            if (sender is IDynControl)
                iscsId = (sender as IDynControl).Info.IDynParentControl.IResourceView.CurrentISystemConfig.ID;
            // Locks on this instance, as FormattingRequired and OnJobInfoError do, so they are
            // serialised with this method.
            lock (this)
            {
                foreach (KeyValuePair<string, LunItem> di in m_lunItems)
                {
                    LunConfigTask task = di.Value.GetTask();
                    if (task != null)
                    {
                        JobInformation.LunType type = JobInformation.LunTypeFromString(task.newTypeId);

                        if (string.IsNullOrEmpty(iscsId))
                            throw new Exception();

                        // The type is saved only when it differs from the old type and parses to a
                        // known value. It is stored as the enum's numeric value in text.
                        if ((di.Value.OldType.ToTypeIdString() != task.newTypeId) &&
                           (type != JobInformation.LunType.Unknown))
                        {
                            LunUtil.SaveLunType(m_iscsiID, m_targetID, di.Value.ID, ((ushort)type).ToString(), iscsId);
                        }

                        // LUNs marked for formatting get a start request and stay open until
                        // status arrives; the others are marked done at once.
                        if (task.format)
                        {
                            StartFormating(task);
                        }
                        else
                        {
                            GetLunItem(di.Value.ID).Done();
                        }
                    }

                }
            }
        }
    }
}
