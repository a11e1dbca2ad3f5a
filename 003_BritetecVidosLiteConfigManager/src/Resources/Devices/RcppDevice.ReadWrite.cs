/*
 * Handles the asynchronous side of reading and writing values on an RCP+ device. Requests go out
 * through an RcpClient, or, for BiCom commands, through a capped queue, and replies come back to
 * rcpCallbackWrite and rcpCallbackRead. The Timer* methods can instead park a reply in a static
 * queue shared by every device; a timer drains that queue one item per tick, and each item carries
 * the device it belongs to. A successful reply updates a per-device cache (m_rcpPlusValues keyed
 * by tag code, m_biComValues keyed by the full command string), then raises change events and
 * logs. A failed reply nulls the cached value, answers the waiting ValueOptions and logs the
 * failure. At most 20 BiCom commands are in flight, and OnBicomCommandReceived frees a slot and
 * starts the next queued command.
 */
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;


using System;
using System.Timers;

using Garnerex.DormeTra.ConfigManager.Shared.Enumerators;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Byte;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using ImagePipeType = System.UInt16;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public partial class RcppDevice : Device
    {
        #region TIMER_RCP_CALLBACK_WRITE
        /// <summary>
        /// Defers a write reply instead of handling it on the caller's thread. Monitor.Enter(this)
        /// serializes calls for one device instance, while the queue's SyncRoot lock guards the
        /// queue, which all instances share.
        /// </summary>
        private void TimerRcpCallbackWrite(object obj, RcpHeader hdr, RTRcpInputStream ris)
        {
            System.Threading.Monitor.Enter(this);
            {
                RcpCallbackItem rcpCallbackItem = new RcpCallbackItem(this, obj, hdr, ris);
                lock (m_rcpCallbackWriteQueue.SyncRoot)
                {
                    // The item keeps this device, so the static timer handler can later dispatch
                    // the reply to the right instance.
                    m_rcpCallbackWriteQueue.Enqueue(rcpCallbackItem);
                }
                // The timer is only switched on here; RcpCallbackWriteTimerEvent switches it off
                // once the queue is empty.
                if (!m_rcpCallbackWriteTimer.Enabled) m_rcpCallbackWriteTimer.Enabled = true;
            }
            System.Threading.Monitor.Exit(this);
        }
        /// <summary>
        /// Static Elapsed handler: it handles at most one queued reply per tick. A backlog of N
        /// replies therefore takes N ticks to drain.
        /// </summary>
        private static void RcpCallbackWriteTimerEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            RcpCallbackItem rcpCallbackItem = null;
            lock (m_rcpCallbackWriteQueue.SyncRoot)
            {
                if (m_rcpCallbackWriteQueue.Count > 0) rcpCallbackItem = (RcpCallbackItem)m_rcpCallbackWriteQueue.Dequeue();
                // The check is made after the dequeue and under the same lock. The tick that takes
                // the last item stops the timer, and a later enqueue turns it back on.
                if (m_rcpCallbackWriteQueue.Count <= 0) m_rcpCallbackWriteTimer.Enabled = false;
            }
            // The reply is processed outside the queue lock, so a slow reply does not block new
            // enqueues.
            if (rcpCallbackItem != null) rcpCallbackItem.Device.rcpCallbackWrite(rcpCallbackItem.Obj, rcpCallbackItem.Hdr, rcpCallbackItem.Ris);
        }
        /// <summary>
        /// Wraps the raw library stream so both entry points share the IRTRcpInputStream overload.
        /// </summary>
        private void rcpCallbackWrite(object obj, RcpHeader hdr, RcpInputStream ris)
        {
            this.rcpCallbackWrite(obj, hdr, new RTRcpInputStream(ris));
        }
        /// <summary>
        /// Processes the reply to any write, including BiCom. The reply is split first on status
        /// (non-zero means failure) and then on BICOM versus an ordinary opcode. A successful reply
        /// ends with the privilege check, the event, logging and the configured-flag step.
        /// </summary>
        private void rcpCallbackWrite(object obj, RcpHeader hdr, IRTRcpInputStream ris)
        {
            if (m_shutdown) return;
            // Received replies are counted even when they fail; m_transmittedCount counts the
            // matching sends.
            m_receivedCount++;
            ValueOptions vo = null;
            if (obj != null)
            {
                // The request state is expected to be the ValueOptions of the request. Anything
                // else makes the cast throw, and a fresh ValueOptions is used instead, so events
                // and logs always have an object to carry.
                try { vo = (ValueOptions)obj; }
                catch { }
            }
            if (vo == null) vo = new ValueOptions();
            vo.Status = hdr.status;
            // Each write reply, failed or not, lowers the outstanding-write count.
            // OnExceptionWriteDeviceValue lowers it when sending throws.
            m_pendingWriteProcesses--;
            if (hdr.opCode != OpCode.BICOM)
            {
                vo.IsReadOperation = false;
            }
            // Failure path. It returns before any cache update, privilege check or configured-flag
            // handling.
            if (hdr.status != 0)
            {
                // The write path passes the opcode to GetErrorString; the read path passes 0.
                vo.ErrorMessage = GetErrorString(hdr.status, (uint)hdr.opCode);

                RcpPlusValue deviceValue = GetDeviceValue(RcpPlusValue.GetRcppTagCode(hdr.opCode));
                if (deviceValue != null)
                {
                    // Clears the cached entry for this num. The change is then processed with the
                    // write flag (true); the read path passes false.
                    SetRcppValueToNull(deviceValue, hdr, vo);
                    ProcessChangedRcpPlusValue(deviceValue, hdr.num, true);
                }
                if (hdr.opCode != OpCode.BICOM) SendRcpPlusEvent(hdr, vo);
                if (hdr.opCode == OpCode.BICOM)
                {
                    // For BiCom, the waiting requester gets a null answer, and the in-flight slot
                    // is released with success false so the next queued command can start.
                    SendValueResponse(vo, null);
                    OnBicomCommandReceived(vo.CommandID, vo, false);

                    LogNet(LoggingType.WRITE_FAILED, hdr, null, vo);
                    // The BiCom error is logged with the fixed code 0xf0 rather than a code taken
                    // from the device.
                    LogNetBiComError(0xf0, vo.CommandID, vo);
                }
                else
                {
                    LogNet(LoggingType.WRITE_FAILED, hdr, null, vo);
                }
                return;
            }

            RcpPlusValue newVal = null;
            if (hdr.opCode == OpCode.BICOM)
            {
                // buffError stays true only if the whole reply was read without an exception. The
                // bytes are used only then and only with at least 5 of them.
                byte[] cmdBuff = null;
                bool buffError = true;
                try
                {
                    // Reads everything available in one call. A shorter or empty stream gives a
                    // short buffer and is filtered by the length check below.
                    int len = ris.available();
                    cmdBuff = new byte[len];
                    ris.read(cmdBuff, 0, len);
                }
                catch
                {
                    SendValueResponse(vo, null);
                    LogNetBiCom(LoggingType.WRITE_FAILED, "rcpp:09A50C31n0", vo, "Corrupt BiCom command reply received.");
                    buffError = false;   //error handled on TimerDetection
                }
                if (buffError && cmdBuff != null && cmdBuff.Length >= 5)
                {
                    //Byte added after checksum from hardware since implementation on hardware started.
                    int index = 0;
                    // Worked case: if byte 0 is 0x8C, index becomes 1. The operation byte is then
                    // read at offset 5 instead of 4, and any payload starts at offset 6.
                    if (cmdBuff[0] >= 0x80)
                    {
                        index++;
                    }

                    string commandID = vo.CommandID;
                    // The operation byte is compared with otError. In that case the optional next
                    // byte is logged as the device's error code, and the command is finished as a
                    // failure.
                    if (cmdBuff.Length > 4 + index && cmdBuff[4 + index] == (byte)BiComOperation.otError)     //Success = 0x80, Failed = 0x81   0x0c8080004c8180004f766572666c6f7700
                    {
                        if (cmdBuff.Length > 5 + index)
                        {
                            LogNetBiComError(cmdBuff[5 + index], commandID, vo);
                        }

                        SendValueResponse(vo, null);
                        OnBicomCommandReceived(commandID, vo, false);
                    }
                    else if (cmdBuff.Length >= 5 + index)
                    {
                        // The BiComValue was created in WriteBiComValue or ReadBiComValue under
                        // the same command id. If none is cached, the reply is dropped without an
                        // answer.
                        BiComValue biComValue = GetBiComValue(commandID);
                        if (biComValue != null)
                        {
                            if (cmdBuff.Length > 5 + index)
                            {
                                // The payload starts right after the operation byte. A reply with
                                // no payload stores null instead.
                                biComValue.SetValue(cmdBuff, 5 + index);
                            }
                            else
                            {
                                biComValue.SetValue((byte[])null);
                            }
                            // The slot is released before the per-operation handling, so the next
                            // queued command is already started when the events below fire.
                            OnBicomCommandReceived(commandID, vo, true);

                            switch ((BiComOperation)cmdBuff[4 + index])
                            {
                                case BiComOperation.otWrite:                    //0x80, 9000, 6d00, f000
                                    break;
                                case BiComOperation.otLoad:                     //0x01, 9000, 8000, f000
                                    LogNetBiCom(LoggingType.WRITE_SUCCESSFUL, biComValue.XmlCommandString, vo, "");
                                    break;
                                case BiComOperation.otStore:                    //0x83
                                    LogNetBiCom(LoggingType.WRITE_SUCCESSFUL, biComValue.XmlCommandString, vo, "");
                                    SendValueResponse(vo, null);
                                    break;
                                case BiComOperation.otTest:                     //0x04
                                    break;
                                case BiComOperation.otMove:                     //0x05
                                    break;
                                case BiComOperation.otCall:                     //0x85   0x0c8500049000c000
                                    break;
                                case BiComOperation.otLoadFlash:                //0x07
                                    break;
                                case BiComOperation.otStream:                   //0x0b
                                    break;
                                case BiComOperation.otOption:                   //0x86
                                    break;
                                case BiComOperation.otLoadRaw:                  //0x8d
                                    break;
                                case BiComOperation.otGetIsa:                   //0x8e
                                    break;
                                case BiComOperation.otGetIsaNum:                //0x0e
                                    break;
                                case BiComOperation.otGetIsaMore:               //0x0d
                                    break;
                                case BiComOperation.otOff:                      //0x00
                                case BiComOperation.otReset:                    //0x02
                                case BiComOperation.otWriteMemory:              //0x03
                                case BiComOperation.otSearch:                   //0x08
                                case BiComOperation.otStore16:                  //0x09
                                case BiComOperation.otLoad16:                   //0x0A
                                    {
                                        LogNetBiCom(LoggingType.WRITE_DONE_ERROR, biComValue.XmlCommandString, vo, "");
                                        SendValueResponse(vo, null);
                                    }
                                    break;
                                case BiComOperation.otDiags:
                                    {
                                        // Length 5 means index is 0 and there is no payload. Any
                                        // other length makes the device's diagnostics answer count
                                        // as unsupported.
                                        if (cmdBuff.Length == 5)
                                        {
                                            LogNetBiCom(LoggingType.NO_TYPE, biComValue.XmlCommandString, vo, cmdBuff);
                                            SendBiComValueChangedEvent(biComValue, vo);
                                        }
                                        else
                                        {
                                            LogNetBiCom(LoggingType.WRITE_FAILED, biComValue.XmlCommandString, vo, "BiCom value not supported by device.");
                                        }
                                    }
                                    break;
                            }
                            // This runs after the switch for every operation, so stores and diagnostics
                            // are logged and announced a second time here; a load's value is answered here only.
                            LogNetBiCom(LoggingType.WRITE_SUCCESSFUL, biComValue.XmlCommandString, vo, biComValue.GetByteArr());
                            SendBiComValueChangedEvent(biComValue, vo);
                            BiComDeviceProperties bip = null;
                            // If the capabilities hold no BiCom properties, a new set is built for
                            // the current Type and kept in m_biComDeviceProperties, so the fields
                            // below still have a target.
                            if (!Capabilities.TryGetBiCom(out bip))
                            {
                                bip = new BiComDeviceProperties(Type);
                                m_biComDeviceProperties = bip;
                            }
                            // Only a few operation codes feed device properties. Only the type
                            // change raises a property-changed event; the version and illuminator
                            // values are stored silently.
                            if (biComValue.OpCodeString == BiComOpCode.NUM_TYPE)
                            {
                                bip.SetType(biComValue.GetUInt16());
                                SendPropertyChangedEvent(new DBProperty[] { DBProperty.Type });
                            }
                            else if (biComValue.OpCodeString == BiComOpCode.NUM_SW_VERSION)
                            {
                                bip.SwVersion = biComValue.GetUInt16();
                            }
                            else if (biComValue.OpCodeString == BiComOpCode.NUM_HW_VERSION)
                            {
                                bip.HwVersion = biComValue.GetUInt16();
                            }
                            else if (biComValue.OpCodeString == BiComOpCode.NUM_ILLUMINATOR_SETUP)
                            {
                                bip.IlluminatorSetup = (IlluminatorSetupEn)(biComValue.GetUInt16());
                            }
                            else if (biComValue.OpCodeString == BiComOpCode.NUM_ISP_GxP_CAPIBILITIES)
                            {
                                if (ConfDeviceCapabilities != null)
                                {
                                    var userStorageValue = biComValue.GetByteArr();
                                    // Values shorter than 4 bytes are ignored. The item is keyed
                                    // by the RCP+ num, cast to the 16-bit ImagePipeType.
                                    if (userStorageValue != null && userStorageValue.Length >= 4)
                                    {
                                        ConfDeviceCapabilities.ImagePipeFeaturesCollection.SetItem((ImagePipeType)hdr.num, userStorageValue);
                                    }
                                }
                            }
                            else if (biComValue.OpCodeString == BiComOpCode.NUM_CAMMODEL_CAPIBILITIES)
                            {
                                if (ConfDeviceCapabilities != null)
                                {
                                    var userStorageValue = biComValue.GetByteArr();
                                    if (userStorageValue != null && userStorageValue.Length >= 4)
                                    {
                                        ConfDeviceCapabilities.BiComDeviceCapabilities.Set(userStorageValue);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Ordinary opcode: get or create the cache entry for its tag code under the table
                // lock. The indexer gives null for a missing key, so concurrent replies for the
                // same opcode share one entry.
                lock (m_rcpPlusValues)
                {
                    newVal = (RcpPlusValue)m_rcpPlusValues[RcpPlusValue.GetRcppTagCode(hdr.opCode)];
                    if (newVal == null)
                    {
                        newVal = new RcpPlusValue(hdr.opCode, this);
                        m_rcpPlusValues.Add(newVal.TagCode, newVal);
                    }
                }
                if (newVal != null)
                {
                    // If SetRcppValue fails, the method returns at once. No change processing,
                    // privilege check, event, log or configured-flag step happens for that reply.
                    if (!SetRcppValue(newVal, hdr, ris, vo)) return;
                    ProcessChangedRcpPlusValue(newVal, hdr.num, true);
                }
            }
            // Runs for BiCom and ordinary successes alike.
            CheckRcppPrivilegeLevel();

            if (hdr.opCode != OpCode.BICOM) SendRcpPlusEvent(hdr, vo);
            object retValue;
            // newVal stays null for BiCom replies, so those are logged here without a value.
            if (newVal != null && newVal.TryGetValue(hdr.num, out retValue))
            {
                LogNet(LoggingType.WRITE_SUCCESSFUL, hdr, retValue, vo);
            }
            else
            {
                LogNet(LoggingType.WRITE_SUCCESSFUL, hdr, null, vo);
            }

            switch (hdr.opCode)
            {
                case OpCode.SET_NETWORK_SETTINGS:
                case OpCode.SET_SYSTEM_PARAM2:
                case OpCode.RESET_TO_DEFAULTS:
                case OpCode.SET_VIDEO_PIPE_RES_MODE:
                case OpCode.RECORD_DEVICE:
                    // Every successful write of these opcodes bumps the counter. Only the first
                    // one (counter == 1), and only for device types not excluded below, sends the
                    // follow-up write, so it is issued at most once while the counter is not
                    // reset.
                    m_setConfiguredFlag++;      //Test tell in device that it is ready to be worked at.
                    if (m_setConfiguredFlag == 1 && Type != DeviceType.BiCom_CamModel && Type != DeviceType.Encoder && Type != DeviceType.Rcpp_CamModel && Type != DeviceType.BiCom_Wiper && Type != DeviceType.Rcpp_Wiper)
                    {
                        WriteDeviceValue("rcpp:0B3F0031n0", false, new ValueOptions());
                    }
                    break;
            }
        }
        /// <summary>
        /// Called when sending a write throws. It balances m_pendingWriteProcesses and reports the
        /// failure as a write error event and log.
        /// </summary>
        private void OnExceptionWriteDeviceValue(OpCode opCode, ushort numDescr, object val, ValueOptions vo)
        {
            m_pendingWriteProcesses--;
            vo.IsReadOperation = false;
            SendRcpPlusRWErrorEvent(opCode, numDescr, vo);
            LogNet(LoggingType.WRITE_FAILED, opCode, numDescr, val, vo, 0);
        }
        #endregion
        #region TIMER_RCP_CALLBACK_READ
        public override void ReadDeviceValue(string cmd, ValueOptions vo)
        {
            ReadDeviceValue(cmd, null, RcppDataType.None, vo);
        }
        /// <summary>
        /// Parses a string control id into opcode and num.
        /// </summary>
        public override void ReadDeviceValue(string cmd, object val, RcppDataType dataType, ValueOptions vo)
        {
            uint opCode = 0;
            ushort numDescr = 0;
            if (!RcpPlusValue.ParseControlId(cmd, ref opCode, ref numDescr))
            {
                // When the id cannot be parsed, a header with status 0x240 and default opcode is
                // made up, so the failure goes through the same log and error reply path as a
                // device-reported failure.
                RcpHeader hdr = new RcpHeader();
                hdr.opCode = default(OpCode);
                hdr.action = 1;
                hdr.num = numDescr;
                hdr.status = 0x240;
                LogNet(LoggingType.READ_FAILED, hdr, null, vo);
                ReplayRWError(true, default(OpCode), numDescr, hdr, vo);
            }
            else
            {
                ReadDeviceValue((OpCode)opCode, numDescr, val, dataType, vo);
            }
        }
        public override void ReadDeviceValue(OpCode opCode, ushort numDescr, ValueOptions vo)
        {
            ReadDeviceValue(opCode, numDescr, null, RcppDataType.None, vo);
        }
        /// <summary>
        /// Sends one RCP+ read. The reply arrives in rcpCallbackRead, with vo passed as the request
        /// state.
        /// </summary>
        public override void ReadDeviceValue(OpCode opCode, ushort numDescr, object val, RcppDataType dataType, ValueOptions vo)
        {
            // A disposed device answers with an error event right away and sends nothing.
            if (m_disposed)
            {
                SendRcpPlusRWErrorEvent(opCode, numDescr, vo);
                return;
            }
            vo.Device = this;

            bool errorExit = false;
            int rcppStatus = 0;

            // The encryption check is made first. A device that fails it reports 592 even if it is
            // also locked; a locked device reports 529.
            if (!EncryptionPassed())
            {
                errorExit = true;
                rcppStatus = 592;
            }
            else if (m_locked)
            {
                errorExit = true;
                rcppStatus = 529;
            }
            if (errorExit)
            {
                // An early error is still logged as a read start before the synthetic error reply,
                // so each start has a matching failure.
                LogNet(LoggingType.READ_START, opCode, numDescr, val, vo, 0);
                RcpHeader hdr = new RcpHeader();
                hdr.opCode = opCode;
                hdr.action = 1;
                hdr.num = numDescr;
                hdr.status = rcppStatus;
                ReplayRWError(true, opCode, numDescr, hdr, vo);
                return;
            }
            LogNet(LoggingType.READ_START, opCode, numDescr, val, vo, 0);
            RcpClient rcppClient = CheckCreateRcppClient();

            int timeout = m_readTimeout;
            // A non-zero per-request timeout in vo overrides the device default.
            if (vo.ReadTimeout != 0) timeout = vo.ReadTimeout;
            try
            {
                if (val == null)
                {
                    // Without a value there is nothing to encode, so the data type is forced to
                    // None. No converter output is then expected and the plain request overload is
                    // used.
                    dataType = RcppDataType.None;
                }

                RcpOutputStream outputStream = null;
                // A converter turns val into a payload stream. If no converter exists for the
                // type, or it returns null, the request is sent without a payload.
                if (Converters.TryGetValue(dataType, out var conv) && conv != null) outputStream = conv(val);

                if (outputStream == null)
                {
                    rcppClient.sendRequest(timeout, opCode, 0, numDescr, rcpCallbackRead, vo);
                }
                else
                {
                    rcppClient.sendRequest(timeout, opCode, 0, numDescr, outputStream, rcpCallbackRead, vo);                    
                }
            }
            catch
            {
                // Send failures are reported as a read error. No reply will come for this request.
                OnExceptionReadDeviceValue(opCode, numDescr, val, vo);
            }
            // Counted even when sending threw, but not for the early-return cases above.
            m_transmittedCount++;
        }
        /// <summary>
        /// Turns a string that parses as a bool, such as "true" or "False", into that bool. Any
        /// other value comes back unchanged. val must not be null, since GetType is called on it.
        /// </summary>
        private static object CheckBoolString(object val)
        {
            bool retVal = false;
            if (val.GetType() == typeof(string) && bool.TryParse((string)val, out retVal))
            {
                return retVal;
            }
            return val;
        }
        /// <summary>
        /// Read counterpart of TimerRcpCallbackWrite: it queues the reply in the shared static read
        /// queue and switches on its timer.
        /// </summary>
        private void TimerRcpCallbackRead(object obj, RcpHeader hdr, RTRcpInputStream ris)
        {
            System.Threading.Monitor.Enter(this);
            RcpCallbackItem rcpCallbackItem = new RcpCallbackItem(this, obj, hdr, ris);
            lock (m_rcpCallbackReadQueue.SyncRoot)
            {
                m_rcpCallbackReadQueue.Enqueue(rcpCallbackItem);
            }
            if (!m_rcpCallbackReadTimer.Enabled) m_rcpCallbackReadTimer.Enabled = true;
            System.Threading.Monitor.Exit(this);
        }
        /// <summary>
        /// Drains the read queue one item per tick and stops the timer once the queue is empty, as
        /// in the write handler.
        /// </summary>
        private static void RcpCallbackReadTimerEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            RcpCallbackItem rcpCallbackItem = null;
            lock (m_rcpCallbackReadQueue.SyncRoot)
            {
                if (m_rcpCallbackReadQueue.Count > 0) rcpCallbackItem = (RcpCallbackItem)m_rcpCallbackReadQueue.Dequeue();
                if (m_rcpCallbackReadQueue.Count <= 0) m_rcpCallbackReadTimer.Enabled = false;
            }
            if (rcpCallbackItem != null) rcpCallbackItem.Device.rcpCallbackRead(rcpCallbackItem.Obj, rcpCallbackItem.Hdr, rcpCallbackItem.Ris);
        }
        private void rcpCallbackRead(object obj, RcpHeader hdr, RcpInputStream ris)
        {
            this.rcpCallbackRead(obj, hdr, new RTRcpInputStream(ris));
        }
        /// <summary>
        /// Processes a read reply. A failure nulls or creates the cache entry and raises an event.
        /// A success with action 1 stores the value, raises a value-changed event and logs.
        /// </summary>
        private void rcpCallbackRead(object obj, RcpHeader hdr, IRTRcpInputStream ris)
        {
            if (m_shutdown) return;
            m_receivedCount++;
            ValueOptions vo = null;
            if (obj != null)
            {
                try { vo = (ValueOptions)obj; }
                catch { }
            }
            if (vo == null) vo = new ValueOptions();
            // Unlike the write callback, this one checks for disposal after the reply has been
            // counted, and it answers with an error event.
            if (m_disposed)
            {
                SendRcpPlusRWErrorEvent(hdr.opCode, hdr.num, vo);
                return;
            }
            vo.IsReadOperation = true;

            vo.Status = hdr.status;
            if (hdr.status != 0)
            {
                vo.ErrorMessage = GetErrorString(hdr.status, 0);
                RcpPlusValue deviceValue = GetDeviceValue(RcpPlusValue.GetRcppTagCode(hdr.opCode));
                if (deviceValue != null)
                {
                    // For tag code 36, a failed read also calls TrySetName(false).
                    if (deviceValue.TagCode == 36) TrySetName(false);
                    // For these group opcodes, a failed read leaves the cached value in place
                    // instead of nulling it.
                    if (hdr.opCode != OpCode.GET_GROUPLIST &&
                        hdr.opCode != OpCode.GET_GROUPPRESET &&
                        hdr.opCode != OpCode.GET_GROUPSCAN)
                    {
                        SetRcppValueToNull(deviceValue, hdr, vo);
                        ProcessChangedRcpPlusValue(deviceValue, hdr.num, false);
                    }
                }
                else
                {
                    // A failed read of an unknown opcode still creates an empty cache entry so
                    // later lookups find it; this add is done under the table lock.
                    deviceValue = new RcpPlusValue(hdr.opCode, this);
                    lock (m_rcpPlusValues)
                    {
                        if (m_rcpPlusValues[deviceValue.TagCode] == null) m_rcpPlusValues.Add(deviceValue.TagCode, deviceValue);
                    }
                }
                // A CLIENT_IDENT failure with status 160 sets m_checkAccessOption. This is the
                // only status that sets it.
                if (hdr.opCode == OpCode.CLIENT_IDENT && hdr.status == 160)
                {
                    m_checkAccessOption = true;
                }

                SendRcpPlusEvent(hdr, vo);
                LogNet(LoggingType.READ_FAILED, hdr, null, vo);
                return;
            }
            // Only replies with action 1 update the cache; any other action is ignored once the
            // status check has passed.
            if (hdr.action == 1)
            {
                CheckRcppPrivilegeLevel();
                RcpPlusValue newVal = null;
                lock (m_rcpPlusValues)
                {
                    newVal = (RcpPlusValue)m_rcpPlusValues[RcpPlusValue.GetRcppTagCode(hdr.opCode)];
                    if (newVal == null)
                    {
                        newVal = new RcpPlusValue(hdr.opCode, this);
                        m_rcpPlusValues.Add(newVal.TagCode, newVal);
                    }
                }
                // If the value cannot be set, the change processing, event and log are all
                // skipped.
                if (!SetRcppValue(newVal, hdr, ris, vo)) return;
                ProcessChangedRcpPlusValue(newVal, hdr.num, false);
                SendRcpPlusValueChangedEvent(hdr.opCode, newVal, hdr.num, vo);
                object retValue;
                // READ_DONE is logged only when a value for this num is actually stored.
                if (newVal.TryGetValue(hdr.num, out retValue))
                {
                    LogNet(LoggingType.READ_DONE, hdr, retValue, vo);
                }
            }
        }
        /// <summary>
        /// Called when sending a read throws. Unlike the write counterpart, it has no pending
        /// counter to balance.
        /// </summary>
        private void OnExceptionReadDeviceValue(OpCode opCode, ushort numDescr, object val, ValueOptions vo)
        {
            vo.IsReadOperation = true;
            SendRcpPlusRWErrorEvent(opCode, numDescr, vo);
            LogNet(LoggingType.READ_FAILED, opCode, numDescr, val, vo, 0);
        }
        /// <summary>
        /// One or more Bicom commands in front of waiting queue will execute simultaneously.
        /// Have to limited number of simultaneous commands in progress on the client side.
        /// </summary>
        private void QueueBicomCommand(ushort numDescr, object val, ValueOptions vo)
        {
            // Both the immediate send and the queuing happen under the m_bicomCommandQueue lock,
            // so the in-flight count check and the add cannot interleave with
            // OnBicomCommandReceived.
            BicomCommand bicomCommand = new BicomCommand(numDescr, val, vo);
            lock (m_bicomCommandQueue)
            {
                // Up to 20 commands are sent at once. From the 21st on, commands wait in FIFO
                // order until a reply frees a slot.
                if (m_bicomProgressList.Count < 20)
                {
                    WriteDeviceValue(OpCode.BICOM, bicomCommand.numDescr, bicomCommand.Value, bicomCommand.vo);
                    m_bicomProgressList.Add(bicomCommand);

                }
                else
                {
                    m_bicomCommandQueue.Enqueue(bicomCommand);
                }
            }
        }
        /// <summary>
        /// Releases the slot held by the command behind this reply and starts the oldest waiting
        /// command. The in-flight count thus stays at or below 20. Replies whose ProtocolManagerTag
        /// is not a BicomCommand are ignored.
        /// </summary>
        private void OnBicomCommandReceived(string id, ValueOptions vo, bool success)
        {
            if ((vo.ProtocolManagerTag is BicomCommand) == false) return;
            lock (m_bicomCommandQueue)
            {
                m_bicomProgressList.Remove((BicomCommand)vo.ProtocolManagerTag);
                if (m_bicomCommandQueue.Count > 0)
                {
                    BicomCommand c = m_bicomCommandQueue.Dequeue();
                    WriteDeviceValue(OpCode.BICOM, c.numDescr, c.Value, c.vo);
                    m_bicomProgressList.Add(c);
                }
            }
        }

        /// <summary>
        /// Validates and caches the BiCom command, logs the start, and for some device types first
        /// queues an extra command. It then encodes val and queues the write.
        /// </summary>
        public override void WriteBiComValue(string cmd, object val, ValueOptions vo)
        {
            if (m_disposed)
            {
                SendShutdownError(vo);
                return;
            }
            vo.Device = this;
            vo.IsReadOperation = false;
            vo.CommandID = cmd;
            vo.Value = val;
            // Ids shorter than 17 characters or without the "bicom:" prefix are rejected at once.
            // The null answer lets the requester finish.
            if (cmd.Length < 17 || !cmd.StartsWith("bicom:"))
            {
                SendValueResponse(vo, null);
                LogNetBiCom(LoggingType.READ_FAILED, cmd, vo, "Corrupt BiCom command.");
                return;
            }

            BiComValue biComValue = null;
            lock (m_biComValues)
            {
                // Cached by the full command string. Unlike ReadBiComValue, an existing entry is
                // reused without SetOperation.
                biComValue = (BiComValue)m_biComValues[cmd];
                if (biComValue == null)
                {
                    biComValue = new BiComValue(cmd, this);
                    m_biComValues.Add(cmd, biComValue);
                }
            }
            biComValue.SetDataType(BiComValue.ParseDataType(cmd));


            string loggingCmd = cmd;
            // The character at index 15 is the operation. When it is 1, B or C it is replaced by
            // 2, and the rewritten id is used for both the log and the command bytes. Example:
            // "...1..." at index 15 becomes "...2...".
            var bicomOp = cmd.Substring(15, 1);
            if (bicomOp == "1" || bicomOp == "B" || bicomOp == "C")
            {
                loggingCmd = cmd.Substring(0, 15) + "2" + cmd.Substring(16);
            }
            LogNetBiCom(LoggingType.WRITE_START, loggingCmd, vo, val);

            switch (Type)
            {
                case DeviceType.Biom:
                case DeviceType.BiCom_CamModel:
                case DeviceType.BiCom_CamModel_CV:
                case DeviceType.BiCom_CamModel_H:
                case DeviceType.BiCom_CamModel_AS:
                case DeviceType.BiCom_EDGE:
                case DeviceType.BiCom_CamModel_MD:
                case DeviceType.BiCom_ColorVuPack:
                case DeviceType.BiCom_CamModel_NX:
                case DeviceType.Biom_LV:
                case DeviceType.BiCom_CamModel_Ultra:
                case DeviceType.BiCom_CamModel_510:
                case DeviceType.BiCom_CamModel_540:
                case DeviceType.BiCom_Wiper:
                    {
                        // Environment.TickCount is in milliseconds. The int subtraction stays
                        // correct across the counter's wrap-around.
                        int now = Environment.TickCount;
                        if (now - m_biComCmdUnlockTickCount > 60000)
                        {
                            // Queued before the actual write, so it takes an earlier slot or queue
                            // position. The timestamp is refreshed on every write, so it is sent
                            // again only after more than 60 seconds without a BiCom write.
                            QueueBicomCommand(0, BiComValue.GetCmdArr("bicom:0002016001us"), vo);
                        }
                        m_biComCmdUnlockTickCount = now;
                    }
                    break;
            }
            // A byte array payload is sent as given; any other value is encoded most significant byte
            // first, as BiComValue reads the values the device sends.
            byte[] cmdBuff = val is byte[] ? BiComValue.GetCmdArr(loggingCmd, (byte[])val) : BiComValue.GetCmdArr(loggingCmd, val, ByteOrder.BigEndian, biComValue.GetDataType());
            // The numDescr for the request comes from the id via ParseRND, using the original cmd
            // rather than loggingCmd.
            QueueBicomCommand(BiComValue.ParseRND(cmd, vo), cmdBuff, vo);
        }
        public override void ReadBiComValue(string cmd, ValueOptions vo)
        {
            // The short overload reads with no value and little-endian order.
            ReadBiComValue(cmd, null, ByteOrder.LittleEndian, vo);
        }
        public override void ReadBiComValue(string cmd, object val, ByteOrder byteOrder, ValueOptions vo)
        {
            if (m_disposed)
            {
                SendShutdownError(vo);
                return;
            }
            vo.Device = this;
            vo.IsReadOperation = true;
            vo.CommandID = cmd;
            if (cmd.Length < 17 || !cmd.StartsWith("bicom:"))
            {
                SendValueResponse(vo, null);
                LogNetBiCom(LoggingType.READ_FAILED, cmd, vo, "Corrupt BiCom command.");
                return;
            }
            BiComValue biComValue = null;
            lock (m_biComValues)
            {
                biComValue = (BiComValue)m_biComValues[cmd];
                if (biComValue == null)
                {
                    biComValue = new BiComValue(cmd, this);
                    m_biComValues.Add(cmd, biComValue);
                }
                else
                {
                    // An existing entry takes the operation from this command string before the
                    // request is built.
                    biComValue.SetOperation(cmd);
                }
            }
            biComValue.SetDataType(BiComValue.ParseDataType(cmd));
            LogNetBiCom(LoggingType.READ_START, cmd, vo, val);

            ushort numDescr = BiComValue.ParseRND(cmd, vo);
            // The value and byte order given by the caller go into the request bytes; the write
            // path always uses big-endian.
            QueueBicomCommand(numDescr, BiComValue.GetCmdArr(cmd, val, byteOrder, biComValue.GetDataType()), vo);
        }
        #endregion TIMER_RCP_CALLBACK_READ

        #region MIDLEWARE_DEVICE_ACCESS
        /// <summary>
        /// Sends the command through NetworkScanner, addressed by this device's MAC address. A null
        /// payload sends an empty stream.
        /// </summary>
        public void SendBroadcastRcpPlusCommand(ushort command, byte[] payload)
        {
            RcpOutputStream os = new RcpOutputStream();
            if (payload != null)
            {
                os.write(payload, 0, payload.Length);
            }
            NetworkScanner.setCommand(NetUtil.GetByteArrMacAddress(MacAddress), command, os);
            return;
        }
        
        /// <summary>
        /// Reads the cache without locking. It returns default(T) when the tag is missing, when no
        /// value exists for numDescr, or when the stored value is not exactly a T. For example, a
        /// stored int asked for as long gives 0.
        /// </summary>
        public override T GetDeviceValue<T>(ushort tagCode, ushort numDescr)
        {
            RcpPlusValue val = (RcpPlusValue)m_rcpPlusValues[tagCode];
            if (val == null) return default(T);
            object retVal;
            if (val.TryGetValue(numDescr, out retVal) && retVal is T)
            {
                return (T)retVal;
            }
            return default(T);
        }
        public override RcpPlusValue GetDeviceValue(ushort tagCode)
        {
            return (RcpPlusValue)(m_rcpPlusValues[tagCode]);
        }
        /// <summary>
        /// Keeps the upper 16 bits of the opcode. Example: 0x00120034 gives 0x0012.
        /// </summary>
        public static UInt16 OpCodeConvert(OpCode opCode)
        {
            return (UInt16)((((uint)opCode) & 0xFFFF0000) >> 16);
        }

        
        #endregion MIDLEWARE_DEVICE_ACCESS
    }
}
