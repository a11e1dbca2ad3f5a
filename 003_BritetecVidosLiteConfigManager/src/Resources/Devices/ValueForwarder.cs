/*
 * Reads and writes batches of RCP+ device values and reports completion through a
 * ValueForwarderDoneEvent. ValueForwarderLoadTask merges the given ForwarderValues by tag code and
 * sends a read for every descriptor while it is being constructed. It counts the responses until
 * every merged value is done, then raises the callback through the sync object.
 * ValueForwarderSaveTask collects values per priority. Once Start runs, it writes the device's
 * stored values in ascending priority order, in segments of up to five writes. Each segment's last
 * response, or a sleep timer, triggers a progress event and the next segment.
 * ValueForwarderSaveTasks keeps one save task per device, and each ForwarderValue tracks its own
 * progress in Done and RcpPlusValueStatus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public class ValueForwarderLoadTask
    {
        IDevice                     m_device;
        ValueForwarderEventArgs     m_eventArgs;
        /// <summary>
        /// Number of merged values whose responses have all arrived; it is compared with
        /// m_eventArgs.Values.Count.
        /// </summary>
        int                         m_done;
        ValueForwarderDoneEvent     m_onDone;
        ISynchronizeInvoke          m_sync;
        IDynControl                 m_control;

        public ValueForwarderLoadTask(IDevice device, List<ForwarderValue> values, ValueForwarderDoneEvent onDone = null, ISynchronizeInvoke sync = null)
        {
            m_device = device;
            m_onDone = onDone;
            m_sync = sync;
            // Keyed by tag code, so several entries for the same value become one set of reads.
            Dictionary<ushort, ForwarderValue> forwarderValues = new Dictionary<ushort, ForwarderValue>();
            foreach (ForwarderValue fv in values)
            {
                if (fv == null)
                    continue;
                ushort tagCode = RcpPlusValue.GetRcppTagCode(fv.OpCode);
                ForwarderValue forwarderValue = null;
                if (!forwarderValues.TryGetValue(tagCode, out forwarderValue))
                {
                    // The first entry for a tag code is copied, which leaves the caller's objects
                    // unchanged. That copy supplies OpCode, timeout and payload for the whole
                    // group. Later entries only add descriptors, and AddNumDescr ignores
                    // duplicates.
                    forwarderValue = new ForwarderValue(fv);
                    forwarderValues.Add(RcpPlusValue.GetRcppTagCode(fv.OpCode), forwarderValue);
                }
                else // Add numDesciptors to forwarderValue
                {
                    foreach (ushort nd in fv.NumDesciptors)
                    {
                        forwarderValue.AddNumDescr(nd);
                    }
                }
            }
            // The reads are issued here, inside the constructor; there is no separate start call.
            Init(forwarderValues);
        }

        public ValueForwarderLoadTask(IDynControl ctrl, IDevice device, List<ForwarderValue> values, ValueForwarderDoneEvent onDone) : this(device, values, onDone, ctrl.Info.IDynParentControl.Sync)
        {
            m_control = ctrl;
        }

        /// <summary>
        /// A Hashtable entry whose value is not a ForwarderValue becomes null and is skipped, so
        /// it does not count towards the completion total.
        /// </summary>
        public ValueForwarderLoadTask(IDynControl ctrl, IDevice device, Hashtable values, ValueForwarderDoneEvent onDone) : this(ctrl, device, values.Cast<DictionaryEntry>().Select(x => x.Value as ForwarderValue).ToList(), onDone)
        {
        }

        /// <summary>
        /// Works like the list form. Which Hashtable entry is seen first for a tag code, and so
        /// supplies timeout and payload, follows Hashtable enumeration order.
        /// </summary>
        public ValueForwarderLoadTask(IDevice device, Hashtable values, ValueForwarderDoneEvent onDone, ISynchronizeInvoke sync = null) : this(device, values.Cast<DictionaryEntry>().Select(x => x.Value as ForwarderValue).ToList(), onDone, sync)
        {
        }

        private void Init(Dictionary<ushort, ForwarderValue> forwarderValues)
        {
            m_eventArgs = new ValueForwarderEventArgs(ValueForwarderAction.Read, true, forwarderValues);
            foreach (KeyValuePair<ushort, ForwarderValue> kv in forwarderValues)
            {
                ForwarderValue fv = kv.Value;
                if (fv != null)
                {
                    foreach (ushort nd in fv.NumDesciptors)
                    {
                        // Each descriptor gets its own ValueOptions carrying the ForwarderValue as
                        // Tag, which is how OnReadResponse finds the value again.
                        ValueOptions vo = new ValueOptions(m_control, new Device.ValueResponseEvent(OnReadResponse), fv);
                        vo.ReadTimeout = fv.Timeout; //If nessescery
                        // A payload goes out only for descriptors that have an entry in Payload;
                        // the other descriptors are plain reads.
                        if (fv.Payload != null && fv.Payload.ContainsKey(nd))
                        {
                            m_device.ReadDeviceValue(fv.OpCode, nd, fv.Payload[nd], fv.PayloadDataType, vo);
                        }
                        else
                        {
                            m_device.ReadDeviceValue(fv.OpCode, nd, vo);
                        }
                    }
                }
            }
        }

        private void OnReadResponse(string id, object val, ValueOptions vo)
        {
            ForwarderValue forwarderValue = vo.Tag as ForwarderValue;
            if (forwarderValue == null)
            {
                return;
            }
            // Every response is recorded, error or not, so failed reads still count toward
            // completion.
            forwarderValue.RcpPlusValueStatus.AppendEvent(vo.Error ? RcpPlusValueEvent.ReceiveError : RcpPlusValueEvent.Received);
            if (vo.Error)
            {
                forwarderValue.RcpPlusValueStatus.ErrorMessage = vo.ErrorMessage;
            }
            // A value is done when received plus failed responses equal its descriptor count. For
            // example, descriptors 1 to 3 finish on the third response, whatever its outcome.
            if (forwarderValue.RcpPlusValueStatus.Received + forwarderValue.RcpPlusValueStatus.ReceiveError == forwarderValue.NumDesciptors.Count)
            {
                ++m_done;
                forwarderValue.Done = true;
            }
            // The done count reaches the number of merged values on the last response, so the
            // callback fires once.
            if (m_done == m_eventArgs.Values.Count)
            {
                if (m_onDone != null)
                {
                    if (m_sync != null)
                    {
                        System.Windows.Forms.Control ctrl = m_sync as System.Windows.Forms.Control;
                        // BeginInvoke needs a window handle, so for a control without one the
                        // callback waits for HandleCreated. The handler unhooks itself, so it
                        // posts only once.
                        if (ctrl != null && !ctrl.IsHandleCreated)
                        {
                            EventHandler onHandleCreated = null;
                            onHandleCreated = new EventHandler((a, b) =>
                            {
                                ctrl.HandleCreated -= onHandleCreated;
                                ctrl.BeginInvoke(m_onDone, m_device, m_eventArgs);
                            });
                            ctrl.HandleCreated += onHandleCreated;
                        }
                        else
                        {
                            m_sync.BeginInvoke(m_onDone, new object[] { m_device, m_eventArgs });
                        }
                    }
                    else
                    {
                        // Without a sync object, the callback runs on whichever thread delivered
                        // the response.
                        m_onDone(m_device, m_eventArgs);
                    }
                }
            }
        }
    }

    public class ValueForwarderSaveTask
    {
        public delegate void ValueForwarderProgressEvent(IDevice device, int succeeded, int failed);
        public event ValueForwarderProgressEvent valueForwarderProgress;

		/// <summary>
		/// The enumerators and their last MoveNext results persist between calls, so each
		/// SaveForwarderSegment call resumes where the previous segment stopped.
		/// </summary>
		IEnumerator m_PriorityListEmumerator;
		IEnumerator m_ValuesEnumerator;
		bool m_PriorityListEmumeratorResult = false;
		bool m_EnumeratorResult = false;
        /// <summary>
        /// m_Done counts write responses over the whole task, and m_total counts values added. Each
        /// added value has a single descriptor, so the two meet once every value has answered.
        /// </summary>
        int m_Done;
        int m_total;
        /// <summary>
        /// Per-segment counters, reset at the start of each segment; the progress event reports
        /// m_Succeeded and m_Failed for that segment only.
        /// </summary>
        int m_ValuesProcessed;
        int m_ValuesExpected;
		bool m_IsSleeping = false;
		int m_Succeeded = 0;
		int m_Failed = 0;
		Timer m_SleepingTimer = null;
		ArrayList m_PriorityList = new ArrayList();
		/// <summary>
		/// Maximum number of writes sent before waiting for responses.
		/// </summary>
		int m_MaxUploadSegmentSize = 5;
		CLock m_Lock = new CLock();
        IDevice m_device;
        Hashtable m_ValuePriority = new Hashtable();
        ValueForwarderDoneEvent m_onDone;
        IDynControl m_ctrl;


        public ValueForwarderSaveTask(IDynControl ctrl, IDevice device, ValueForwarderDoneEvent onDone)
        {
            m_ctrl = ctrl;
            m_device = device;
            m_onDone = onDone;
        }

        /// <summary>
        /// True only if every value is done and none has a transmit error. Values closed without a
        /// write by the stall path in CheckDoneValueForwarderStatusWrite count as done here.
        /// </summary>
        private bool ForwarderWriteSuccessful
        {
            get
            {
                foreach (DictionaryEntry kv in m_ValuePriority) // Enumerate through priorities
                {
                    ForwarderValuePriority priority = (ForwarderValuePriority)kv.Value;
                    if (priority != null)
                    {
                        foreach (ForwarderValue fv in priority) // Enumerate through FowardValues per priority
                        {
                            if (!fv.Done || fv.RcpPlusValueStatus.TransmitError > 0) // Not done or Transmit Error
                            {
                                return false;
                            }

                        }
                    }
                }

                return true;
            }
        }

        public void Add(int priority, OpCode opCode, int numDescr, IDynControl ctrl)
        {
            Add(priority, opCode, numDescr, 0, 0, ctrl);
        }

        /// <summary>
        /// Each call adds one value with the single descriptor numDescr. A timeout of 0 becomes
        /// 5000 ms, and values of equal priority keep their insertion order.
        /// </summary>
        public void Add(int priority, OpCode opCode, int numDescr, int timeout = 0, int sleep = 0, IDynControl ctrl = null)
        {
            if (timeout == 0)
            {
                timeout = 5000; //Default value
            }
            ForwarderValuePriority prio = null;
            prio = null;
            if (m_ValuePriority.ContainsKey(priority))
            {
                prio = (ForwarderValuePriority)m_ValuePriority[priority];
            }

            if (prio == null)
            {
                prio = new ForwarderValuePriority();
                m_ValuePriority.Add(priority, prio);
            }
            if (prio == null)
            {
                return;
            }
            prio.Add(new ForwarderValue(opCode, numDescr, 1, timeout, sleep));
            ++m_total;
        }

        /// <summary>
        /// Call after all Add calls. Priorities are written lowest number first, and this call
        /// sends the first segment.
        /// </summary>
        public void Start()
        {
            m_Done = 0;
            foreach (DictionaryEntry kv in m_ValuePriority)
            {
                m_PriorityList.Add((int)kv.Key);
            }
            m_PriorityList.Sort();
            m_PriorityListEmumerator = m_PriorityList.GetEnumerator();
            SaveForwarderSegment();
        }

		private void SaveForwarderSegment()
		{
            // After Dispose has nulled the enumerator, this returns without writing.
            if (m_PriorityListEmumerator == null)
                return;
			lock (m_Lock)
			{
                m_ValuesProcessed = 0;
                m_ValuesExpected = 0;
				m_Succeeded = 0;
				m_Failed = 0;
				int count = 0;
				// The priority enumerator only moves when the previous segment finished its
				// priority; otherwise the current priority is resumed.
				if (m_PriorityListEmumeratorResult == false)
					m_PriorityListEmumeratorResult = m_PriorityListEmumerator.MoveNext();
				while (m_PriorityListEmumeratorResult)
				{
					int fvp = (int)m_PriorityListEmumerator.Current;
					ForwarderValuePriority priority = (ForwarderValuePriority)m_ValuePriority[fvp];
					if (priority != null)
					{
						// A non-null values enumerator means a previous segment stopped inside
						// this priority.
						if (m_ValuesEnumerator == null)
							m_ValuesEnumerator = priority.GetEnumerator();
						if (m_EnumeratorResult == false)
							m_EnumeratorResult = m_ValuesEnumerator.MoveNext();
						bool AddValuesNotPossible = false;
						while (m_EnumeratorResult)
						{
							ForwarderValue fv = (ForwarderValue)m_ValuesEnumerator.Current;
							if (fv != null)
							{
								// What is written is the device's currently stored value for the
								// tag, not data held in the ForwarderValue.
								RcpPlusValue rpv = m_device.GetDeviceValue(RcpPlusValue.GetRcppTagCode(fv.OpCode));
								if (rpv != null)
								{
                                    ValueOptions vo = new ValueOptions(m_ctrl, new Device.ValueResponseEvent(OnWriteResponse), fv);
									vo.WriteTimeout = fv.Timeout; //If nessescery
                                    
                                    // A value with its own timeout or a sleep is still written,
                                    // but it ends the segment, so responses are awaited right
                                    // after it.
                                    if (m_device.WriteTimeout != fv.Timeout) //Critical values as --> battery, UPSRuntime --> MultiWriteMode won't work
                                    {
                                        AddValuesNotPossible = true;
                                    }
                                    if (fv.Sleep > 0)
                                    {
                                        m_IsSleeping = true;
                                        AddValuesNotPossible = true;
                                    }
                                    foreach (ushort nd in fv.NumDesciptors)
									{
                                        object val = rpv.GetValue(nd);//Store value must be executed before -->For example Compression will be changed by DIFw before valueforwarder task is started!
										// A descriptor with no stored value is neither written
										// nor counted as expected.
										if (val != null)
										{
                                            // Both counters count descriptors, so a value with
                                            // several descriptors can push count past the segment
                                            // size.
                                            ++m_ValuesExpected;
                                            m_device.WriteDeviceValue(fv.OpCode, nd, val, vo);
                                            ++count;
                                        }
									}
								}
							}
							// Moved forward before any break, so the next segment starts at the
							// following value instead of rewriting this one.
							m_EnumeratorResult = m_ValuesEnumerator.MoveNext();
							// The segment size counts writes across priorities. Example: priority
							// 1 holds three values and priority 2 holds four, each with a stored
							// value. The first segment writes three plus two, and the second
							// segment writes the last two.
							if (count >= m_MaxUploadSegmentSize||AddValuesNotPossible)
								break;
						}
						// The priority ran out without filling the segment, so its enumerator is
						// dropped and the next priority is taken.
						if ((count < m_MaxUploadSegmentSize)&&!AddValuesNotPossible)
                        {
                                m_ValuesEnumerator = null;
                                m_EnumeratorResult = false;
						}
						else
							break;
					}
					m_PriorityListEmumeratorResult = m_PriorityListEmumerator.MoveNext();
				}
				// If nothing was written, no response will ever run the check, so it is called
				// here. With priorities still pending it also runs now, but it only acts once
				// processed matches expected.
				if (m_PriorityListEmumeratorResult || m_ValuesExpected == 0)
				{
                    CheckDoneValueForwarderStatusWrite();
				}
			}
		}

		private void OnWriteResponse(string id, object val, ValueOptions vo)
		{
			RcpPlusValueEvent evnt = vo.Error ? RcpPlusValueEvent.TransmitError : RcpPlusValueEvent.Transmitted;
			// The ForwarderValue arrives as the ValueOptions Tag set in SaveForwarderSegment.
			ForwarderValue fv = vo.Tag as ForwarderValue;
            fv.RcpPlusValueStatus.AppendEvent(evnt);
			if (vo.Error)
				fv.RcpPlusValueStatus.ErrorMessage = vo.ErrorMessage;
            // Marked done even on error; the error stays in the status, where
            // ForwarderWriteSuccessful looks for it.
            fv.Done = true;
            ++m_Done;
            ++m_ValuesProcessed;
			if (evnt == RcpPlusValueEvent.Transmitted)
				++m_Succeeded;
			else if (evnt == RcpPlusValueEvent.TransmitError)
				++m_Failed;
			// A successful write of a value with Sleep holds off the next segment for Sleep
			// milliseconds. A failed write does not wait.
			if (m_IsSleeping == true && evnt == RcpPlusValueEvent.Transmitted && fv.Sleep > 0)
			{
				if (m_SleepingTimer == null)
				{
					m_SleepingTimer = new Timer(fv.Sleep);
					m_SleepingTimer.Elapsed += ForwarderWriteSleepingTimerEvent;
				}
				// The single timer is reused and re-armed with this value's Sleep.
				m_SleepingTimer.Interval = fv.Sleep;
				m_SleepingTimer.Enabled = true;
				return;
			}

			CheckDoneValueForwarderStatusWrite();
		}

		/// <summary>
		/// Runs after each write response, after a sleep ends, and from SaveForwarderSegment.
		/// </summary>
		private void CheckDoneValueForwarderStatusWrite()
		{
            // Acts only once all of the current segment's writes are answered, then reports that
            // segment's counts.
            if (m_ValuesProcessed == m_ValuesExpected)
            {
                valueForwarderProgress?.Invoke(m_device, m_Succeeded, m_Failed);
                if (m_Done != m_total)
                {
                    // The last segment wrote nothing, yet some values are still open, for example
                    // those with no stored value. They are closed as done so that m_Done can reach
                    // m_total and the task can finish.
                    if (!m_PriorityListEmumeratorResult && m_ValuesExpected == 0)
                    {
                        foreach (DictionaryEntry kv in m_ValuePriority) //No values expected 
                        {
                            ForwarderValuePriority fvp = (ForwarderValuePriority)kv.Value;
                            if (fvp != null)
                            {
                                foreach (ForwarderValue fv in fvp)
                                {
                                    if (!fv.Done)
                                    {
                                        fv.Done = true;
                                        ++m_Done;
                                    }
                                }
                            }
                        }
                        CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Warning, "RcppDevice.CheckDoneValueForwarderStatusWrite: Infinite loop detected!");
                    }
                    else
                    {
                        SaveForwarderSegment();
                        // The next segment reports completion itself, from its own check or its
                        // responses, so it is not posted a second time here.
                        return;
                    }
                }
            }
            // Completion is posted through the parent control's Sync with the overall success
            // flag, so m_ctrl has to be set for a save task.
            if (m_Done == m_total)
			{
				ValueForwarderEventArgs eventArgs = new ValueForwarderEventArgs(ValueForwarderAction.Write, ForwarderWriteSuccessful, null, m_ValuePriority);
				m_ctrl.Info.IDynParentControl.Sync.BeginInvoke(m_onDone, new object[] { m_device, eventArgs });
            }
		}

		/// <summary>
		/// Runs on a timer thread. Disabling the timer first stops System.Timers.Timer from
		/// repeating before the check continues the task.
		/// </summary>
		private void ForwarderWriteSleepingTimerEvent(object source, ElapsedEventArgs e)
		{
			m_SleepingTimer.Enabled = false;
			m_IsSleeping = false;
			CheckDoneValueForwarderStatusWrite();
		}

		/// <summary>
		/// Stops the timer, unhooks its handler and drops the queued values and enumerators.
		/// </summary>
		public void Dispose()
		{
			if (m_SleepingTimer != null)
			{
				m_SleepingTimer.Stop();
				m_SleepingTimer.Elapsed -= ForwarderWriteSleepingTimerEvent;
			}

			if (m_ValuePriority != null)
			{
				m_ValuePriority.Clear();
			}

			m_PriorityList = null;
			m_PriorityListEmumerator = null;
			m_ValuesEnumerator = null;
			m_SleepingTimer = null;
			m_Lock = null;
		}

	}

    /// <summary>
    /// One save task per device, all sharing the same control and callback. Dictionary.Add throws
    /// if a device appears twice.
    /// </summary>
    public class ValueForwarderSaveTasks : Dictionary<IDevice, ValueForwarderSaveTask>
    {
        public ValueForwarderSaveTasks(IDynControl ctrl, IEnumerable<IDevice> devices, ValueForwarderDoneEvent onDone)
        {
            foreach (IDevice device in devices)
            {
                Add(device, new ValueForwarderSaveTask(ctrl, device, onDone));
            }
        }

        /// <summary>
        /// Every element must be an IDevice; the foreach cast throws on any other type.
        /// </summary>
        public ValueForwarderSaveTasks(IDynControl ctrl, ArrayList devices, ValueForwarderDoneEvent onDone)
        {
            foreach (IDevice device in devices)
            {
                Add(device, new ValueForwarderSaveTask(ctrl, device, onDone));
            }
        }

        /// <summary>
        /// Each task's Start sends its first segment; the tasks then progress independently.
        /// </summary>
        public void Start()
        {
            foreach (var kv in Values)
            {
                kv.Start();
            }
        }
    }

    /// <summary>
    /// One value to read or write: an opcode, a set of descriptor numbers, an optional payload per
    /// descriptor, and status counters.
    /// </summary>
    public class ForwarderValue
    {
        public const int opWrite = 1;
        public OpCode OpCode;
        public int Sleep;
        public Dictionary<int, object> Payload; //If we want to send Payload-data in valueForwarderTask
        public RcpPlusValueStatus RcpPlusValueStatus;
        public bool Done; // Done with read or write response
        int m_numDescrCount;
        int m_numDescrStart = -1;
        List<int> m_numDescriptors;
        /// <summary>
        /// Built lazily from start and count when no explicit list was given; for example, start 3
        /// and count 2 give 3 and 4. A negative count gives an empty set, such as a uint above
        /// int.MaxValue cast by the constructor. The read-only wrapper shows later AddNumDescr
        /// changes.
        /// </summary>
        public IReadOnlyCollection<int> NumDesciptors //AKA Read-only-property
        {
            get
            {
                if (m_numDescriptors == null)
                {
                    var count = m_numDescrCount >= 0 ? m_numDescrCount : 0;
                    m_numDescriptors = Enumerable.Range(m_numDescrStart, count).ToList();
                }
                return m_numDescriptors.AsReadOnly();
            }
        }

        public int Timeout = 5000; // Specific timeout per ForwarderValue, otherwise default timeout will be 5000 ms
        public RcppDataType PayloadDataType = RcppDataType.None;

        public ForwarderValue(OpCode opCode, IEnumerable<ushort> numDescriptors)
        {
            OpCode = opCode;
            m_numDescriptors = new List<int>();
            foreach (ushort numDescriptor in numDescriptors)
            {
                m_numDescriptors.Add(numDescriptor);
            }
            RcpPlusValueStatus = new RcpPlusValueStatus(opCode);
        }
        public ForwarderValue(OpCode opCode, IEnumerable<int> numDescriptors)
        {
            OpCode = opCode;
            m_numDescriptors = new List<int>();
            foreach (int numDescriptor in numDescriptors)
            {
                m_numDescriptors.Add(numDescriptor);
            }
            RcpPlusValueStatus = new RcpPlusValueStatus(opCode);
        }
        public ForwarderValue(OpCode opCode, int numDescrStart, uint numDescrCount = 1, int timeout = 5000, int sleep = 0)
        {
            OpCode = opCode;
            m_numDescrStart = numDescrStart;
            m_numDescrCount = (int)numDescrCount;
            Timeout = timeout;
            Sleep = sleep;
            RcpPlusValueStatus = new RcpPlusValueStatus(opCode);
        }
        /// <summary>
        /// Descriptors and payload entries go into new collections, with the payload objects
        /// themselves shared. Status starts fresh and Done starts false.
        /// </summary>
        public ForwarderValue(ForwarderValue forwarderValue)
        {
            OpCode = forwarderValue.OpCode;
            m_numDescrStart = forwarderValue.m_numDescrStart;
            m_numDescrCount = forwarderValue.m_numDescrCount;
            Timeout = forwarderValue.Timeout;
            Sleep = forwarderValue.Sleep;
            if (forwarderValue.m_numDescriptors != null)
            {
                m_numDescriptors = new List<int>(forwarderValue.m_numDescriptors);
            }
            if (forwarderValue.Payload != null)
            {
                Payload = new Dictionary<int, object>();
                foreach (var pload in forwarderValue.Payload)
                {
                    Payload.Add(pload.Key, pload.Value);
                }
            }
            PayloadDataType = forwarderValue.PayloadDataType;
            RcpPlusValueStatus = new RcpPlusValueStatus(OpCode);
        }

        /// <summary>
        /// A range is turned into an explicit list first; then nd is added unless it is already
        /// present.
        /// </summary>
        public void AddNumDescr(int nd)
        {
            if (m_numDescriptors == null)
            {
                m_numDescriptors = NumDesciptors.ToList();
            }

            if (!m_numDescriptors.Contains(nd))
            {
                m_numDescriptors.Add(nd);
            }
        }

        /// <summary>
        /// After Clear, a list that was already built stays empty rather than being rebuilt from
        /// the range.
        /// </summary>
        public void Clear()
        {
            m_numDescrStart = -1;
            m_numDescrCount = 0;
            if (m_numDescriptors != null)
            {
                m_numDescriptors.Clear();
            }
            if (Payload != null)
            {
                Payload.Clear();
            }
        }
    }

    /// <summary>
    /// The ForwarderValues added under one priority, in insertion order.
    /// </summary>
    public class ForwarderValuePriority : ArrayList
    {
        public ForwarderValuePriority() : base()
        {

        }
    }
}
