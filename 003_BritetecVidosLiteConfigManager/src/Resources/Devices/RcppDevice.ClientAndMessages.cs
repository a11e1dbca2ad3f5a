/*
 * Handles the RCP+ side of a device: it owns the RcpClient, routes unsolicited device messages to
 * subscribed consumers, answers ping replies, sends raw and typed write requests, caches received
 * values and opens an RTSP WebSocket tunnel. Consumers register per opcode in
 * m_messageSubscriptions. The client holds a single message-callback registration, whose ID is
 * kept in m_rcpClientSubscribedMessageId, and any change to the set of non-empty opcodes drops
 * that registration and registers MessageCallback again. Clients are made on demand by
 * CheckCreateRcppClient or CreateRcpClient, which seed placeholder null consumers so
 * connection-state opcodes always reach MessageCallback. Connection-loss messages and
 * DisconnectLocal both drop the client and reset TLS and trust state, so the next write builds a
 * fresh client.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// Rcpp device
    /// </summary>
    public partial class RcppDevice : Device
    {
        #region Event Callback

        /// <summary>
        /// Handles the reply to a ping request; obj is the request state and is used as
        /// ValueOptions when it is one. A non-zero status updates Status, answers the caller and
        /// may re-arm m_pingTimer. A successful reply (status 0, action 1) decides whether the
        /// device is ready, and that result drives the privilege check, the caller's answer and a
        /// pending reload of initial values.
        /// </summary>
        private void rcpCallbackPing(object obj, RcpHeader hdr, RcpInputStream ris)
        {
            // Once shut down, replies are dropped and the caller gets no response.
            if (m_shutdown)
            {
                return;
            }
            ValueOptions vo = null;
            if (obj != null)
            {
                try
                {
                    // A state object of another type makes the cast throw; the exception is
                    // swallowed and the ping falls back to a fresh ValueOptions below.
                    vo = (ValueOptions)obj;
                }
                catch
                {
                }
            }
            if (vo == null)
            {
                vo = new ValueOptions();
            }
            if (vo.Device == null)
            {
                // Responses are sent through vo, so it must point at this device even when the
                // caller left Device unset.
                vo.Device = this;
            }
            // Stays 0 unless a Ping reply is read. Then pingReply == 100 is false, so the caller gets a
            // negative response on the error path.
            uint pingReply = 0u;
            // Any non-zero status is handled as a failed ping; the three branches differ only in
            // the new Status and in what the caller is told.
            if (hdr.status != 0)
            {
                // Status 160 marks the device Online and shows the booting warning; this branch
                // sends no response to vo.
                if (hdr.status == 160)
                {
                    base.Status = DeviceStatus.Online;
                    SetMessage(MessageType.WarningBooting, null);
                }
                else if (hdr.status == 64)
                {
                    // Status 64 counts as a positive answer: the device becomes Authenticated and
                    // the caller gets true with status 0.
                    base.Status = DeviceStatus.Authenticated;
                    if (vo != null)
                    {
                        vo.IsReadOperation = true;
                        vo.Status = 0;
                        vo.SendResponse(true, null);
                    }
                }
                else
                {
                    // Every other status leaves the device Unreachable and passes the raw status
                    // to the caller.
                    base.Status = DeviceStatus.Unreachable;
                    if (vo != null)
                    {
                        vo.IsReadOperation = true;
                        vo.Status = hdr.status;
                        vo.SendResponse(pingReply == 100, null);
                    }
                }
                // Every failure status is published as an RCP+ event and logged, whichever branch
                // ran above.
                SendRcpPlusEvent(hdr, 
                                new ValueOptions
                {
                    Status = hdr.status
                });
                
                LogNet(LoggingType.Error, hdr, null, new ValueOptions());
                // While a reload is waiting for the device to come online, re-enabling the timer
                // schedules another ping, so failures are retried until a good reply arrives.
                if (m_reloadWhenOnline && m_pingTimer != null)
                {
                    m_pingTimer.Enabled = true;
                    return;
                }
            }
            else if (hdr.action == 1)
            {
                // Only a successful reply with action 1 gets here. deviceReady starts true and is
                // cleared by each check that finds the device not yet usable; a protocol other
                // than Ping or BiCom leaves it true.
                bool deviceReady = true;
                if (m_pingProtocol == PingProtocolEn.Ping)
                {
                    // Devices of the storage-manager family skip the reply check, so deviceReady
                    // stays true but pingReply stays 0, and the caller's answer below is false for
                    // them.
                    if (!base.IsStorageManagerFamily)
                    {
                        try
                        {
                            // Only a reply of exactly 100 means ready. For example, a reply of 50
                            // clears deviceReady and re-arms the timer, provided m_pingTimer
                            // exists; without a timer deviceReady is left true. A read failure is
                            // logged and leaves pingReply at 0.
                            pingReply = ris.readULong();
                            LogNet(LoggingType.InCom, hdr, pingReply, vo);
                        }
                        catch (Exception ex)
                        {
                            CmLog.Log(LoggingType.Exception, "Device.rcpCallbackPing: " + ex.Message);
                        }
                        if (pingReply != 100 && m_pingTimer != null)
                        {
                            deviceReady = false;
                            m_pingTimer.Enabled = true;
                        }
                        // Any reply of 100 or more, including 100 itself, shows the booting
                        // warning.
                        if (pingReply >= 100)
                        {
                            SetMessage(MessageType.WarningBooting, null);
                        }
                    }
                }
                else if (m_pingProtocol == PingProtocolEn.BiCom)
                {
                    // BiCom replies are read as raw bytes. Index 4 carries the result flag, and
                    // the bytes from index 5 on carry either an error code or the value.
                    byte[] reply = null;
                    bool replyRead = true;
                    try
                    {
                        int length = ris.available();
                        reply = new byte[length];
                        ris.read(reply, 0, length);
                    }
                    catch
                    {
                        // A reply that cannot be read still answers the caller with a null value
                        // before replyRead is cleared.
                        SendValueResponse(vo, null);
                        LogNetBiCom(LoggingType.Error, "rcpp:09A50C31n0", vo, "Corrupt BiCom command reply received.");
                        replyRead = false;
                    }
                    if (replyRead && reply != null && reply.Length >= 5)
                    {
                        // A zero result flag means the command failed. A sixth byte, when present,
                        // is logged as the error code together with the command ID; for example, a
                        // reply whose byte 4 is 0 and byte 5 is 7 logs error 7 and marks the
                        // device not ready.
                        if (reply[4] == 0)
                        {
                            if (reply.Length > 5)
                            {
                                LogNetBiComError(reply[5], vo.CommandID, vo);
                            }
                            SendValueResponse(vo, null);
                            deviceReady = false;
                        }
                        else if (reply.Length >= 5)
                        {
                            // With a non-zero flag and more than 5 bytes, the payload from offset
                            // 5 is parsed into a BiComValue and logged when NetReceived logging is
                            // active; the device stays ready either way.
                            BiComValue biComValue = new BiComValue("bicom:0002011001ul", this);
                            if (biComValue != null && reply.Length > 5)
                            {
                                biComValue.SetValue(reply, 5);
                                if (CmLog.Active.HasFlag(LoggingCategory.NetReceived))
                                {
                                    LogNet(LoggingType.InCom, hdr, biComValue.GetValueString(), vo);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A read failure or a reply shorter than 5 bytes counts as not ready.
                        deviceReady = false;
                    }
                }
                if (deviceReady)
                {
                    // The privilege check runs only once the device has answered as ready.
                    CheckRcppPrivilegeLevel();
                }
                if (vo != null)
                {
                    // BiCom callers get the readiness result. Ping callers get true only for a
                    // reply of exactly 100, with the header status attached.
                    if (m_pingProtocol == PingProtocolEn.BiCom)
                    {
                        vo.SendResponse(deviceReady, null);
                    }
                    else
                    {
                        vo.IsReadOperation = true;
                        vo.Status = hdr.status;
                        vo.SendResponse(pingReply == 100, null);
                    }
                }
                // A pending reload finishes on the first ready reply. The flag is cleared and, if
                // initial values must be reloaded, the after-reset property handler is detached
                // before LoadInitialValues runs. A reply that is not ready re-arms the timer to
                // ping again.
                if (m_reloadWhenOnline)
                {
                    if (deviceReady)
                    {
                        m_reloadWhenOnline = false;
                        if (m_reloadInitialValues)
                        {
                            propertiesChanged -= OnProprtyChangedAfterReset;
                            LoadInitialValues(8);
                            return;
                        }
                    }
                    else if (m_pingTimer != null)
                    {
                        m_pingTimer.Enabled = true;
                    }
                }
            }
        }

        #endregion 

        #region IDevice implementation

        /// <summary>
        /// Subscribe to rcp message
        /// </summary>
        /// <param name="receiver"></param>
        /// <param name="opcodes"></param>
        /// <param name="sync"></param>
        public override void SubscribeMessage(IMessageConsumer receiver, OpCode[] opcodes, ISynchronizeInvoke sync)
        {
            // Records which sync object delivers messages to this receiver; calling again for the
            // same receiver replaces it for all its opcodes.
            m_messageSync[receiver] = sync;
            // newOpcode becomes true when an opcode had no consumers before, the only case in
            // which the client's callback registration must change. Adding a receiver to an opcode
            // that already has entries, including the null placeholder from CreateRcpClient, does
            // not re-register.
            bool newOpcode = false;
            foreach (OpCode opcode in opcodes)
            {
                IMessageConsumer[] consumers;
                if (!m_messageSubscriptions.TryGetValue(opcode, out consumers))
                {
                    m_messageSubscriptions.TryAdd(opcode, new IMessageConsumer[] { receiver });
                    newOpcode = true;
                    continue;
                }
                if (consumers.Length == 0)
                {
                    newOpcode = true;
                }
                // Arrays are replaced rather than changed in place, so an array MessageCallback
                // already fetched keeps its old contents. Example: {null} becomes {null,
                // receiver}, which passes the dispatch check in MessageCallback because its length
                // is above 1.
                if (!consumers.Contains(receiver))
                {
                    IMessageConsumer[] newValue = new IMessageConsumer[consumers.Length + 1];
                    Array.Copy(consumers, newValue, consumers.Length);
                    newValue[consumers.Length] = receiver;
                    m_messageSubscriptions[opcode] = newValue;
                }
            }
            lock (this)
            {
                if (newOpcode)
                {
                    // With a live registration, the client is kept and only the registration is
                    // redone so that it covers the new opcode. Otherwise a new client is built
                    // from the URL and its credential and stored in m_rcpClient; this path sets no
                    // live-check interval and seeds none of the placeholder opcodes that
                    // CreateRcpClient adds.
                    RcpClient client = m_rcpClient;
                    if (client != null && m_rcpClientSubscribedMessageId != 0L)
                    {
                        client.unsubscribeMessageCallback(m_rcpClientSubscribedMessageId);
                        m_rcpClientSubscribedMessageId = 0L;
                    }
                    else
                    {
                        m_credential = m_url.Credential;
                        client = (m_rcpClient = new RcpClient(m_url.URL, m_credential));
                    }
                    // Registers one callback for every opcode that now has at least one entry.
                    subscribeMessagesInternal(client);
                }
            }
        }

        /// <summary>
        /// UnSubscribe to rcp message
        /// </summary>
        /// <param name="receiver"></param>
        /// <param name="opcodes"></param>
        public override void UnSubscribeMessage(IMessageConsumer receiver, OpCode[] opcodes = null)
        {
            // consumerListEmptied records whether any opcode lost its last consumer, which
            // requires registering again without that opcode.
            bool consumerListEmptied = false;
            if (m_messageSubscriptions == null)
            {
                return;
            }
            // With no opcodes given, the receiver is removed from every opcode and its sync object
            // is dropped.
            if (opcodes == null)
            {
                ISynchronizeInvoke sync;
                m_messageSync.TryRemove(receiver, out sync);
                foreach (KeyValuePair<OpCode, IMessageConsumer[]> item in m_messageSubscriptions)
                {
                    if (item.Value.Contains(receiver))
                    {
                        List<IMessageConsumer> list = item.Value.ToList();
                        list.Remove(receiver);
                        // The emptied array stays in the dictionary with length 0.
                        // subscribeMessagesInternal skips it, and a later SubscribeMessage treats
                        // the opcode as new.
                        m_messageSubscriptions[item.Key] = list.ToArray();
                        if (list.Count == 0)
                        {
                            consumerListEmptied = true;
                        }
                    }
                }
            }
            else
            {
                // notSubscribed is set when a listed opcode exists but the receiver is not among
                // its consumers; opcodes missing from the dictionary are skipped and do not count.
                bool notSubscribed = false;
                foreach (OpCode opcode in opcodes)
                {
                    IMessageConsumer[] value = null;
                    if (!m_messageSubscriptions.TryGetValue(opcode, out value))
                    {
                        continue;
                    }
                    if (value.Contains(receiver))
                    {
                        List<IMessageConsumer> list = value.ToList();
                        list.Remove(receiver);
                        m_messageSubscriptions[opcode] = list.ToArray();
                        if (list.Count == 0)
                        {
                            consumerListEmptied = true;
                        }
                    }
                    else
                    {
                        notSubscribed = true;
                    }
                }
                // The sync object is dropped only when the receiver was found on every listed
                // opcode that exists, even if it still holds other opcodes; MessageCallback then
                // falls back to DeviceManager.SynchronizingObject for it.
                if (!notSubscribed)
                {
                    ISynchronizeInvoke sync;
                    m_messageSync.TryRemove(receiver, out sync);
                }
            }
            // Registration is redone only when a client with an active registration exists;
            // otherwise the emptied list is simply left out of the next registration.
            if (consumerListEmptied)
            {
                RcpClient client = m_rcpClient;
                if (client != null && m_rcpClientSubscribedMessageId != 0L)
                {
                    client.unsubscribeMessageCallback(m_rcpClientSubscribedMessageId);
                    m_rcpClientSubscribedMessageId = 0L;
                    subscribeMessagesInternal(client);
                }
            }
        }
        /// <summary>
        /// Collects every opcode with a non-empty consumer array, including arrays that hold only a
        /// null placeholder, and registers MessageCallback once for all of them. With no opcodes
        /// the ID is set to 0 and nothing is registered. An earlier registration is not removed
        /// here, so callers unsubscribe first.
        /// </summary>
        private void subscribeMessagesInternal(RcpClient client)
        {
            List<OpCode> list = new List<OpCode>();
            foreach (KeyValuePair<OpCode, IMessageConsumer[]> messageSubscription in m_messageSubscriptions)
            {
                if (messageSubscription.Value.Length != 0)
                {
                    list.Add(messageSubscription.Key);
                }
            }
            if (client != null)
            {
                m_rcpClientSubscribedMessageId = ((list.Count != 0) ? client.subscribeMessageCallback(MessageCallback, null, list.ToArray()) : 0);
            }
        }

    #endregion

        /// <summary>
        /// Reads the payload as the type that RcpPlusValue.GetRcppDataType assigns to the opcode
        /// and returns it boxed. It returns null when no bytes are available, when the read throws
        /// (logged with the opcode as eight hex digits), or when the type has no case below.
        /// </summary>
        internal static object ReadInputStream(OpCode opCode, RcpInputStream ris)
        {
            object result = null;
            byte[] bytes = null;
            if (ris.available() > 0)
            {
                try
                {
                    switch (RcpPlusValue.GetRcppDataType(opCode))
                    {
                        case RcppDataType.Flag:
                            result = ris.readFlag();
                            break;
                        case RcppDataType.TOctet:
                            result = ris.readOctet();
                            break;
                        case RcppDataType.TWord:
                            result = ris.readUShort();
                            break;
                        case RcppDataType.TInt:
                            result = ris.readInt();
                            break;
                        case RcppDataType.TDWord:
                            result = ris.readULong();
                            break;
                        // Octet payloads take every remaining byte, giving a byte[] of whatever
                        // length arrived.
                        case RcppDataType.POctet:
                            {
                                int length = ris.available();
                                bytes = new byte[length];
                                ris.read(bytes, 0, length);
                                result = bytes;
                                break;
                            }
                        case RcppDataType.PString:
                            result = ris.readString();
                            break;
                        case RcppDataType.PUnicode:
                            result = ris.readWString();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    CmLog.Log(LoggingType.MessageRelated, "Exception in Device.ReadInputStream, OpCode 0x" + $"{(uint)opCode:X8}" + ": " + ex.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// Subscribe rcp message
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="header"></param>
        /// <param name="ris"></param>
        private void MessageCallback(object sender, RcpHeader header, RcpInputStream ris)
        {
            // After shutdown, messages are ignored: no state change, no dispatch and no event.
            if (m_shutdown)
            {
                return;
            }
            // The payload is decoded once. Some opcodes update device state first, then each
            // consumer gets the value through its sync object, and finally the
            // rcpPlusMessageReceived event fires.
            object value = ReadInputStream(header.opCode, ris);
            LogNet(LoggingType.MessageRelated, header, value, new ValueOptions());
            switch (header.opCode)
            {
                case OpCode.StorageSelectActiveHardDisk:
                    {
                        // lowerV is true for VIPX-family devices above version 592 and for VRMM
                        // devices; the report stores the opposite in LowerV250 before parsing the
                        // raw payload bytes.
                        bool lowerV = RcppUtil.IsDeviceFamily(this, VersionTools.DeviceFamilyType.VIPX, ">", 592u) || Type == DeviceType.VRMM;
                        if (m_storageReport == null)
                        {
                            m_storageReport = new StorageReport();
                        }
                        if (m_storageReport != null)
                        {
                            m_storageReport.LowerV250 = !lowerV;
                            m_storageReport.Set((byte[])value);
                        }
                        break;
                    }
                case OpCode.ExtStorageManagerV2IsRunning1:
                    // Running-state messages are accepted only for num 1 to 32 with a decoded
                    // value. If the first recording has no entry, or its stored state for that num
                    // already equals the new value, the method returns, so consumers and
                    // rcpPlusMessageReceived hear only actual changes.
                    if (header.num < 1 || header.num > 32 || value == null)
                    {
                        return;
                    }
                    if (RecordingManager.Recording[0] == null || RecordingManager.Recording[0].ManagerRunning[header.num] == (bool)value)
                    {
                        return;
                    }
                    break;
                // Same rule as above, applied to the second recording.
                case OpCode.ExtStorageManagerV2IsRunning2:
                    if (header.num < 1 || header.num > 32 || value == null)
                    {
                        return;
                    }
                    if (RecordingManager.Recording[1] == null || RecordingManager.Recording[1].ManagerRunning[header.num] == (bool)value)
                    {
                        return;
                    }
                    break;
                case OpCode.VersionInfo:
                    // A version message runs the privilege check again.
                    CheckRcppPrivilegeLevel();
                    break;
                case OpCode.AuthenticationTimeout:
                    base.Status = DeviceStatus.Unreachable;
                    break;
                case OpCode.EncryptionError:
                    base.Status = DeviceStatus.Unreachable;
                    break;
                case OpCode.LineReplaced:
                    base.Status = DeviceStatus.Online;
                    break;
            }
            // On line replaced, encryption error or authentication timeout, the client reference
            // is dropped without calling disconnect, and TLS and trust state are reset, so the
            // next CheckCreateRcppClient builds a new client.
            if (header.opCode == OpCode.LineReplaced || header.opCode == OpCode.EncryptionError || header.opCode == OpCode.AuthenticationTimeout)
            {
                m_rcpClient = null;
                TLS.Clear();
                TrustLevel = CMSecurity.TrustLevel.Unknown;
            }
            // Dispatch needs a real consumer: the array must start with a non-null entry or have
            // more than one entry. An array holding only the null placeholder seeded by
            // CreateRcpClient passes no message on.
            if (m_messageSubscriptions.TryGetValue(header.opCode, out var consumers) && ((consumers.Length != 0 && consumers[0] != null) || consumers.Length > 1))
            {
                foreach (IMessageConsumer mc in consumers)
                {
                    if (mc == null)
                    {
                        continue;
                    }
                    // Receivers without a stored sync object fall back to
                    // DeviceManager.SynchronizingObject. BeginInvoke runs consumers asynchronously
                    // through that object, while the event below runs right away on the callback
                    // thread.
                    if (!m_messageSync.TryGetValue(mc, out var sync))
                    {
                        sync = DeviceManager.SynchronizingObject;
                    }
                    sync.BeginInvoke(new System.Action(delegate
                    {
                        mc.MessageReceived(this, header.opCode, header.num, value);
                    }), null);
                }
            }
            if (rcpPlusMessageReceived != null)
            {
                rcpPlusMessageReceived(this, header.opCode, header.num, value);
            }
        }

        #region Disconnect

        /// <summary>
        /// Disconnect the device
        /// </summary>
        public override void Disconnect()
        {
            // Disconnects without removing the message registration; the stored registration ID is
            // left as it is.
            DisconnectLocal(false);
        }

        /// <summary>
        /// Disconnect the device
        /// </summary>
        /// <param name="unsubscribe"></param>
        /// <summary>Set while the connection failed at network level; a disconnect clears it.</summary>
        public bool NetworkError { get; protected set; }

        /// <summary>
        /// Host part of the device URL, used in the disconnect log line.
        /// </summary>
        private string HostName => URL.Host;

        /// <summary>
        /// Drops the client under m_rcpClientLock and resets connection security state. With
        /// unsubscribe set, the registration ID is cleared and then removed from the client before
        /// disconnect. TLS, NetworkError and TrustLevel are reset outside the lock, even when no
        /// client exists.
        /// </summary>
        protected void DisconnectLocal(bool unsubscribe)
        {
            lock (m_rcpClientLock)
            {
                if (m_rcpClient != null)
                {
                    if (unsubscribe && m_rcpClientSubscribedMessageId != 0L)
                    {
                        long subscribeMessageId = m_rcpClientSubscribedMessageId;
                        m_rcpClientSubscribedMessageId = 0L;
                        m_rcpClient?.unsubscribeMessageCallback(subscribeMessageId);
                    }
                    m_rcpClient?.disconnect();
                    m_rcpClient = null;
                }
            }
            TLS.Clear();
            NetworkError = false;
            TrustLevel = CMSecurity.TrustLevel.Unknown;
            CmLog.Log(LoggingType.MessageRelated, $"Encryption passed state of device '{HostName}' disconnected");
        }
        #endregion 

        #region Public methods
        /// <summary>
        /// Parses RCPP value which is sent by device
        /// </summary>
        /// <param name="opCode"></param>
        /// <param name="numDescr"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public RcpPlusValue AddRcppValue(OpCode opCode, ushort numDescr = 0, object val = null, ValueOptions vo = null, bool generateEvent = true)
        {
            // Without options, the operation counts as a read when bit 0 of the opcode is clear.
            // Example: an even opcode is a read and an odd one a write, and for a write
            // ProcessChangedRcpPlusValue receives true.
            if (vo == null)
            {
                vo = new ValueOptions
                {
                    IsReadOperation = ((uint)opCode & 1u) == 0
                };
            }
            RcpPlusValue rcpPlusValue = null;
            // One RcpPlusValue is kept per tag code and shared by all numeric descriptors; lookup
            // and creation share one lock, so concurrent callers get the same instance.
            lock (m_rcpPlusValues)
            {
                rcpPlusValue = (RcpPlusValue)m_rcpPlusValues[RcpPlusValue.GetRcppTagCode(opCode)];
                if (rcpPlusValue == null)
                {
                    rcpPlusValue = new RcpPlusValue(opCode, this);
                    m_rcpPlusValues.Add(rcpPlusValue.TagCode, rcpPlusValue);
                }
            }
            // The value is stored outside the lock under its numeric descriptor. With
            // generateEvent false the value is only cached, with no change processing and no
            // event.
            rcpPlusValue.SetValue(numDescr, val);
            if (generateEvent)
            {
                ProcessChangedRcpPlusValue(rcpPlusValue, numDescr, !vo.IsReadOperation);
                SendRcpPlusValueChangedEvent(opCode, rcpPlusValue, numDescr, vo);
            }
            return rcpPlusValue;
        }

        /// <summary>
        /// Add bicom value
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public BiComValue AddBiComValueSilent(string cmd, byte[] val)
        {
            // Creates and caches a BiCom value only on first use of cmd. An existing entry is
            // returned unchanged and val is ignored; no event is sent in either case.
            BiComValue biComValue = null;
            lock (m_biComValues)
            {
                biComValue = (BiComValue)m_biComValues[cmd];
                if (biComValue == null)
                {
                    biComValue = new BiComValue(cmd, this);
                    biComValue.SetValue(val);
                    m_biComValues.Add(cmd, biComValue);
                }
            }
            return biComValue;
        }

        /// <summary>
        /// Adds or changes ClusterGroup settings. Does not change the saved settings.
        /// </summary>
        /// <param name="cgs"></param>
        public override void AddClusterGroupSettings(ClusterGroupSettings cgs)
        {
            // A null argument is ignored. The first call stores a copy built from cgs, and later
            // calls merge into the stored instance through SetClusterGroupSettings.
            if (cgs != null)
            {
                if (m_clusterGroupSettings == null)
                {
                    m_clusterGroupSettings = new ClusterGroupSettings(cgs);
                }
                else
                {
                    m_clusterGroupSettings.SetClusterGroupSettings(cgs);
                }
            }
        }
        
        /// <summary>
        /// If an unknown device is connected this method can be used to generate a new
        /// device type name like vip-xxxx. However, this method will only create a temporary
        /// device type. To store this permanently BritetecConfigManagerCore.FindOemDeviceName(...)
        /// and BritetecConfigManagerCore.SaveOemDevice(...) must be called.
        /// </summary>
        /// <param name="oemDeviceName">OemDeviceName name or null if there is no reservation</param>
        public void CreateNewDeviceType(string oemDeviceName = null)
        {
            // Builds a device type from the hardware version, the hardware and product IDs read
            // here, the XML details and the capabilities, and assigns it to Type at once.
            GetDeviceTypeIDs(out var hardwareId, out var productId);
            Type = DeviceTypes.CreateNewDeviceType(HWVersion, hardwareId, productId, oemDeviceName, m_xmlDeviceDetails, m_deviceCapability);
        }

        #endregion

        #region RCP+ messages

        /// <summary>
        /// Reconnect to the device
        /// </summary>
        public override void Reconnect()
        {
            // The client is disconnected and dropped without removing its registration or
            // resetting TLS state, then the base reconnect runs.
            m_rcpClient?.disconnect();
            m_rcpClient = null;
            base.Reconnect();
        }

        /// <summary>
        /// Check if need to create RCP client
        /// </summary>
        /// <returns></returns>
        private RcpClient CheckCreateRcppClient()
        {
            // Reuses the current client unless none exists or m_reconnect asks for a new one; the
            // flag is cleared before creating, so one request yields one new client.
            lock (this)
            {
                RcpClient rcpClient = m_rcpClient;
                if (rcpClient == null || m_reconnect)
                {
                    m_reconnect = false;
                    rcpClient = CreateRcpClient();
                }
                return rcpClient;
            }
        }

        /// <summary>
        /// Create RCP client
        /// </summary>
        /// <param name="liveCheckInterval"></param>
        /// <returns></returns>
        private RcpClient CreateRcpClient(int liveCheckInterval = 10)
        {
            lock (this)
            {
                // An existing client is disconnected with its registration removed, so it sends no
                // more messages to MessageCallback.
                if (m_rcpClient != null)
                {
                    DisconnectLocal(unsubscribe: true);
                }
                // A single-null array is a placeholder consumer. TryAdd adds it only where the
                // opcode has no entry, which keeps real subscribers, and it makes
                // subscribeMessagesInternal register these four opcodes so MessageCallback tracks
                // connection state even without consumers.
                List<IMessageConsumer> list = new List<IMessageConsumer>();
                list.Add(null);
                m_messageSubscriptions.TryAdd(OpCode.VersionInfo, list.ToArray());
                m_messageSubscriptions.TryAdd(OpCode.EncryptionError, list.ToArray());
                m_messageSubscriptions.TryAdd(OpCode.AuthenticationTimeout, list.ToArray());
                m_messageSubscriptions.TryAdd(OpCode.LineReplaced, list.ToArray());
                // A new client resets m_setConfiguredFlag and re-reads the credential from m_url
                // before connecting.
                m_setConfiguredFlag = 0;
                m_credential = m_url.Credential;
                RcpClient rcpClient = new RcpClient(m_url.URL, m_credential);
                // liveCheckInterval defaults to 10 and is passed to the client unchanged.
                rcpClient.setLiveCheckInterval(liveCheckInterval);
                m_rcpClient = rcpClient;
                subscribeMessagesInternal(rcpClient);
                return rcpClient;
            }
        }

        /// <summary>
        /// Variant that connects to a caller-given URL and credential. It neither seeds placeholder
        /// opcodes nor updates m_credential, so the registration covers only opcodes that already
        /// have entries.
        /// </summary>
        private RcpClient CreateRcpClient(string url, NetworkCredential credential, int liveCheckInterval = 10)
        {
            lock (this)
            {
                if (m_rcpClient != null)
                {
                    DisconnectLocal(unsubscribe: true);
                }
                m_setConfiguredFlag = 0;
                RcpClient rcpClient = new RcpClient(url, credential);
                rcpClient.setLiveCheckInterval(liveCheckInterval);
                m_rcpClient = rcpClient;
                subscribeMessagesInternal(rcpClient);
                return rcpClient;
            }
        }
        
        /// <summary>
        /// Create ONVIF device based on this device attributes.
        /// ONVIF device will be cached and it will be restarted when device attributes are changed.
        /// ONVIF device will be disconnected with RcppDevice.
        /// </summary>
        /// <returns>ONVIF device created by RcppDevice attribute</returns>
        public OnvifDevice CreateOnvifDevice()
        {
            // The ONVIF device is cached and compared by a URL built from SecureHttpUrl, and an
            // unchanged URL returns the cached instance. Otherwise events are detached from the
            // old instance, and a new one is created, typed and connected to DeviceManager events.
            Url newOnvifUrl = new Url(SecureHttpUrl);
            if (m_onvifDevice != null)
            {
                if (m_onvifDevice.URL.Equals(newOnvifUrl))
                {
                    return m_onvifDevice;
                }
                DeviceManager.DisconnectEvents(m_onvifDevice);
            }
            m_onvifDevice = new OnvifDevice(DeviceType.IxdalinOnvifApi, Name, newOnvifUrl);
            m_onvifDevice.SetTypeDetails("Ixdalin", m_typeInfo.Name);
            DeviceManager.ConnectEvents(m_onvifDevice);
            return m_onvifDevice;
        }

        /// <summary>
        /// Rise an Exception to a Task completion source
        /// </summary>
        /// <typeparam name="T">Rcpp method call return type</typeparam>
        /// <param name="tcs">Task completion source promise</param>
        /// <param name="message">Exception message</param>
        private void RiseException<T>(TaskCompletionSource<T> tcs, string message)
        {
            // Fails the task with an exception built from message. An already completed task is
            // left as it is, and any failure to set the exception is swallowed.
            if (tcs.Task.IsCompleted)
            {
                return;
            }
            Exception ex = new Exception(message);
            try
            {
                tcs.TrySetException(ex);
            }
            catch
            {
            }
        }

        /// <summary>
        /// This method is called, as the promise is resolved, to complete the task
        /// </summary>
        /// <param name="object">The state object sent in the send request</param>
        /// <param name="hdr"></param>
        /// <param name="payload"></param>
        private void OnDoRcppResponse(object @object, RcpHeader hdr, RcpInputStream payload)
        {
            // Completion callback for DoRcppRequest. A state of another type returns at once and
            // the task stays incomplete.
            RcpRequestState state = @object as RcpRequestState;
            if (state == null)
            {
                return;
            }
            // Here bit 0 set marks a get request. A non-zero status fails the task with the text
            // from GetErrorString and disposes the state.
            bool isGetRequest = ((uint)hdr.opCode & 1u) == 1;
            if (hdr.status != 0)
            {
                LogNet(isGetRequest ? LoggingType.RcpWReply : LoggingType.Error, hdr);
                RiseException(state.TaskCompletionSource, $"Rcpp request failed {GetErrorString(hdr.status)}");
                state.Dispose();
                return;
            }
            // The result is the payload bytes. An empty payload returns the original request bytes
            // for get requests and EmptyReponse for others.
            byte[] response = EmptyReponse;
            if (payload.available() > 0)
            {
                int size = payload.available();
                response = new byte[size];
                payload.read(response, 0, size);
            }
            else if (isGetRequest)
            {
                response = state.RequestData;
            }
            LogNet(isGetRequest ? LoggingType.RcppGetRelated : LoggingType.InCom, hdr, response);
            try
            {
                // SetResult throws when the task has already finished, for example after
                // cancellation through the token in DoRcppRequest; the general catch then calls
                // RiseException, which returns because the task is complete. The state is disposed
                // on every path.
                state.TaskCompletionSource.SetResult(response);
            }
            catch (OperationCanceledException)
            {
                state.TaskCompletionSource.TrySetCanceled();
            }
            catch (Exception ex)
            {
                RiseException(state.TaskCompletionSource, ex.Message);
            }
            finally
            {
                state.Dispose();
            }
        }

        /// <summary>
        /// Sends an Rcpp request
        /// </summary>
        /// <param name="opcode"></param>
        /// <param name="numericDescriptor"></param>
        /// <param name="body">Request (data) in octets, can be null</param>
        /// <returns>Promise that will be resolved, containing the Rcpp reponse payload</returns>
        public override Task<byte[]> DoRcppRequest(uint opcode, int numericDescriptor, Stream body, CancellationToken cancellationToken = default)
        {
            // Returns a task at once, and OnDoRcppResponse completes it when the reply arrives.
            // Cancelling the token cancels the task, after which a late reply changes nothing.
            TaskCompletionSource<byte[]> promise = new TaskCompletionSource<byte[]>();
            CancellationTokenRegistration cancelation = cancellationToken.Register(() => { promise.TrySetCanceled(cancellationToken); });
            byte[] requestData = null;
            // The body is copied from its current position to its end into a byte array, which is
            // kept in the state so OnDoRcppResponse can return it for get requests with an empty
            // reply.
            if (body != null)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    body.CopyTo(ms);
                    requestData = ms.ToArray();
                }
            }
            // Bit 0 set marks a get request, which only selects the log type; both kinds use a
            // timeout of 5000.
            bool isGetRequest = (opcode & 1) == 1;
            int timeout = isGetRequest ? 5000 : 5000;
            LogNet(isGetRequest 
                ? LoggingType.RcpWRelated 
                : LoggingType.OutCom, (OpCode)opcode, (ushort)numericDescriptor, requestData, null, 0);
            RcpRequestState requestState = new RcpRequestState
            {
                TaskCompletionSource = promise,
                RequestData = requestData
            };
            // With data, the bytes go out in an output stream; without data, the overload with no
            // stream is used. Both pass the state so that OnDoRcppResponse finds the task.
            if (requestData != null)
            {
                RcpOutputStream ros = new RcpOutputStream();
                ros.write(requestData, 0, requestData.Length);
                Client.sendRequest(timeout, (OpCode)opcode, 0u, (ushort)numericDescriptor, ros, OnDoRcppResponse, requestState);
            }
            else
            {
                Client.sendRequest(timeout, (OpCode)opcode, 0u, (ushort)numericDescriptor, OnDoRcppResponse, requestState);
            }
            return promise.Task;
        }

        /// <summary>
        /// Opens a WebSocket to the device's RTSP tunnel on the HTTP host and port, with Basic
        /// authentication from the device URL's username and password. The line number appears only
        /// in the failure log. On failure the error is logged and rethrown.
        /// </summary>
        public override async Task<WebSocket> GetRtspWebSocket(int line, CancellationToken cancellationToken)
        {

            // The certificate callback on ServicePointManager is process-wide, so the current one
            // is saved and restored in finally whether the connect succeeds or throws.
            RemoteCertificateValidationCallback backup = ServicePointManager.ServerCertificateValidationCallback;

            try
            {
                ClientWebSocket websocket = new ClientWebSocket();

                Uri httpUri = new Uri(this.HttpUrl);
                // Example: an https base whose path is "/" gives scheme wss and path
                // /websocket/rtsp_tunnel, because the trailing slash is trimmed before the suffix
                // is added.
                string wsScheme = httpUri.Scheme == "https" ? "wss" : "ws";

                UriBuilder wsUriBuilder = new UriBuilder()
                {
                    Scheme = wsScheme,
                    Host = httpUri.Host,
                    Port = httpUri.Port,
                    Path = httpUri.AbsolutePath.TrimEnd('/') + "/websocket/rtsp_tunnel"
                };

                wsUriBuilder.Path = wsUriBuilder.Path.Replace("//", "/");

                var wsUri = wsUriBuilder.Uri;

                CmLog.Log(LoggingCategory.WebView2, $"Connecting to WebSocket: {wsUri}");

                string credentials = "";
                // The password is read only inside the SecureStringTools callback; the header
                // carries the Base64 of the UTF-8 text username:password.
                SecureStringTools.Use(URL.SecurePassword, pwd => 
                {
                    credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(URL.Username + ":" + pwd));
                });

                websocket.Options.SetRequestHeader("Authorization", $"Basic {credentials}");

                // For wss, the device certificate is checked by
                // CMSecurity.RemoteCertificateValidationCallback while the connect runs.
                if (wsScheme == "wss")
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CMSecurity.RemoteCertificateValidationCallback);


                websocket.Options.KeepAliveInterval = TimeSpan.FromSeconds(30);

                CmLog.Log(LoggingCategory.RTPStreaming, $"Connecting RTSP via WebSocket: {wsUri}");


                await websocket.ConnectAsync(wsUri, cancellationToken);

                CmLog.Log(
                    LoggingCategory.RTPStreaming,
                    $"WebSocket connected successfully. State: {websocket.State}"
                );

                return websocket;
            }
            catch (Exception ex)
            {
                CmLog.Log(
                    LoggingCategory.RTPStreaming,
                    $"Failed to connect WebSocket for line {line}: {ex.Message}"
                );
                throw;
            }
            finally
            {
                ServicePointManager.ServerCertificateValidationCallback = backup;
            }
        }

        #endregion 

        #region Values and commands

        #region IDevice

        /// <summary>
        /// Writes the specified device cmd.
        /// </summary>
        /// <param name="cmd"> bicom command</param>
        /// <param name="val">The value.</param>
        /// <param name="vo">Value options</param>
        public override void WriteDeviceValue(string cmd, object val, ValueOptions vo)
        {
            // Parses the control ID into an opcode and a numeric descriptor. An ID that fails to
            // parse is answered as an error with OpCode.None and status 576 through ReplayRWError,
            // and nothing is sent.
            uint opCode = 0u;
            ushort numDescr = 0;
            if (!RcpPlusValue.ParseControlId(cmd, ref opCode, ref numDescr))
            {
                RcpHeader hdr = new RcpHeader
                {
                    opCode = OpCode.None,
                    action = 1,
                    num = numDescr,
                    status = 576
                };
                LogNet(LoggingType.Error, hdr, null, vo);
                ReplayRWError(true, OpCode.None, numDescr, hdr, vo);
            }
            else
            {
                WriteDeviceValue((OpCode)opCode, numDescr, val, vo);
            }
        }

        /// <summary>
        /// Writes the specified rcp value
        /// </summary>
        /// <param name="opCode"></param>
        /// <param name="numDescr"></param>
        /// <param name="val"></param>
        /// <param name="vo"></param>
        public override void WriteDeviceValue(OpCode opCode, ushort numDescr, object val, ValueOptions vo)
        {
            // After dispose the caller only gets the shutdown error. vo is written before any
            // other check, so it must not be null.
            if (m_disposed)
            {
                SendShutdownError(vo);
                return;
            }
            vo.Device = this;
            vo.Value = val;
            bool refused = false;
            int status = 0;
            // Writes are refused before sending: status 592 when encryption did not pass,
            // otherwise 529 when the device is locked. The encryption check comes first, so a
            // locked device without passed encryption reports 592. Refusals leave the pending and
            // transmitted counters unchanged.
            if (!EncryptionPassed())
            {
                refused = true;
                status = 592;
            }
            else if (m_locked)
            {
                refused = true;
                status = 529;
            }
            if (refused)
            {
                LogNet(LoggingType.RcpWRelated, opCode, numDescr, val, vo);
                RcpHeader h = new RcpHeader
                {
                    opCode = opCode,
                    action = 1,
                    num = numDescr,
                    status = status
                };
                ReplayRWError(false, opCode, numDescr, h, vo);
                return;
            }
            // The pending count rises before the null check, so a null value also counts. A null
            // value is not sent: a synthetic reply with status 528 goes straight to
            // TimerRcpCallbackWrite with an empty stream.
            m_pendingWriteProcesses++;
            if (val == null)
            {
                RcpHeader hdr = new RcpHeader
                {
                    opCode = opCode,
                    action = 1,
                    num = numDescr,
                    status = 528
                };
                TimerRcpCallbackWrite(vo, hdr, new RTRcpInputStream());
                return;
            }
            LogNet(LoggingType.RcpWRelated, opCode, numDescr, val, vo);
            RcpClient client = null;
            // The client is created on demand, and it may be new after m_reconnect or after a
            // connection-loss message.
            client = CheckCreateRcppClient();
            // vo.WriteTimeout overrides m_writeTimeout unless it is 0.
            int sendTimeout = m_writeTimeout;
            if (vo.WriteTimeout != 0)
            {
                sendTimeout = vo.WriteTimeout;
            }
            try
            {
                RcpOutputStream rcpOutputStream = null;
                // The converter for the opcode's data type turns val into the request stream; with
                // no converter or a null entry the stream stays null. The reply goes to
                // rcpCallbackWrite with vo as state.
                if (Converters.TryGetValue(GetDataType(opCode), out var converter) && converter != null)
                {
                    rcpOutputStream = converter(val);
                }
                client.sendRequest(sendTimeout, opCode, 0u, numDescr, rcpOutputStream, rcpCallbackWrite, vo);
            }
            catch
            {
                // A send that throws is handed to OnExceptionWriteDeviceValue.
                OnExceptionWriteDeviceValue(opCode, numDescr, val, vo);
            }
            // The transmitted count rises after a successful send and after a failed one alike.
            m_transmittedCount++;
        }
        #endregion


        #endregion

    }
}
