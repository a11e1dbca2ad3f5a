using System.Collections.Generic;
using System.Timers;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

#pragma warning disable

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class uVCAItem
    {
        public delegate void DoneEvent(uVCAItem _uVCAItem, bool succeeded);

        public event DoneEvent done;

        private Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice m_device;
        /// <summary>
        /// The line being configured, counted from 1; the Done stage advances it up to
        /// m_videoInputCount.
        /// </summary>
        private int m_lineID = 1;
        private Dictionary<uint, ViprocTaggedConfig> m_viprocTaggedConfig = new Dictionary<uint, ViprocTaggedConfig>();
        /// <summary>
        /// The state the device has confirmed through write responses; it decides whether
        /// SwitchViprocConfigEditing sends the start, continue or stop command.
        /// </summary>
        private ConfigEditingMode m_configEditingMode = ConfigEditingMode.Idle;
        private byte m_configViprocMode = 1;
        /// <summary>
        /// Kept false while a batch of writes goes out, so CheckSave cannot act on a partial count.
        /// </summary>
        private bool m_sendRequestDone = true;
        /// <summary>
        /// ConvertValueID makes each template line-specific before sending, and responses are
        /// matched against the templates after ConvertValueToReadAndIDTo0.
        /// </summary>
        private const string StartViprocConfigEditing = "rcpp:0A380830n0";
        private const string StopViprocConfigEditing = "rcpp:0A390830n0";
        private const string ContViprocConfigEditing = "rcpp:0A3A0830n0";
        private const string ViprocMode = "rcpp:0A650130n0";
        private const string ViprocTaggedConfig = "rcpp:0A420C30n0";
        private const string ViprocParams = "rcpp:08020C30n0";
        private bool m_disposed = false;
        /// <summary>
        /// Set while a start, stop or continue command awaits its answer; nothing new is sent until
        /// its response or error clears it.
        /// </summary>
        private bool m_msgLock = false;
        private System.Timers.Timer m_configEditingTimer;
        private System.Timers.Timer m_sendTimer;
        /// <summary>
        /// The mode last requested, which the editing timer re-applies.
        /// </summary>
        private ConfigEditingMode m_configTargetMode = ConfigEditingMode.Run;
        private SaveValuesMode m_saveValuesMode;
        /// <summary>
        /// These counters cover the stage in progress: the writes issued, confirmed and failed.
        /// </summary>
        private int m_savedCount = 0;
        private int m_valuesToSave = 0;
        private int m_rwError = 0;
        private int m_videoInputCount = 0;

        /// <summary>
        /// The stages of one line run in declaration order; each Wait value holds the stage until a
        /// response or m_sendTimer moves it on.
        /// </summary>
        public enum SaveValuesMode : int
        {
            Unknown = 0,
            ViprocMode,
            ViprocModeWait,
            AnalysisType,
            AnalysisTypeWait,
            Done
        }

        public enum ConfigEditingMode : int
        {
            Run = 0,
            Idle
        }

        /// <summary>
        /// A null device leaves the timers unset and m_videoInputCount at zero, so Start then
        /// returns false before using them.
        /// </summary>
        public uVCAItem(IDevice device)
        {
            m_device = device;
            if (m_device == null)
            {
                return;
            }

            m_videoInputCount = m_device.Capabilities.VideoInputCount;
            m_configEditingTimer = new System.Timers.Timer();
            // Elapsed fires on a thread-pool thread every five seconds until the timer is stopped.
            m_configEditingTimer.Interval = 5000;
            m_configEditingTimer.Elapsed += ConfigEditingTimer_Elapsed;
            m_sendTimer = new System.Timers.Timer();
            // System.Timers.Timer repeats by default, which is why SendTimer_Elapsed stops it
            // first so that each Start yields one tick.
            m_sendTimer.Elapsed += SendTimer_Elapsed;
        }

        public void Dispose()
        {
            m_disposed = true;
            if (m_configEditingTimer != null)
            {
                m_configEditingTimer.Stop();
            }
        }

        public bool Start()
        {
            // Returning false tells uVCA not to count this item.
            if (m_videoInputCount <= 0)
            {
                return false;
            }

            // Clearing the lock lets the start command go out. When its response arrives,
            // CheckSave sees both counters at zero, which starts the ViprocMode stage.
            m_msgLock = false;
            SwitchViprocConfigEditing(ConfigEditingMode.Run);
            m_configEditingTimer.Start();
            m_saveValuesMode = SaveValuesMode.ViprocMode;
            return true;
        }

        public void LoadValue(string id)
        {
            uint code = 0x00000000;
            ushort rUint = 0x0000;
            // An id that cannot be parsed sends nothing, so no response follows.
            bool res = RcpPlusValue.ParseControlId(id, ref code, ref rUint);
            if (!res)
            {
                return;
            }

            m_device.ReadDeviceValue((RcpPlus.OpCode)code, rUint,
                new ValueOptions(new Device.ValueResponseEvent(OnResponse)));
        }

        public void LoadValue(string id, object val)
        {
            uint code = 0x00000000;
            ushort rUint = 0x0000;
            if (!RcpPlusValue.ParseControlId(id, ref code, ref rUint))
            {
                return;
            }

            // Also passes val and the data type that RcpPlusValue derives from the opcode.
            m_device.ReadDeviceValue((RcpPlus.OpCode) code, rUint, val,
                RcpPlusValue.GetRcppDataType((RcpPlus.OpCode) code),
                new ValueOptions(new Device.ValueResponseEvent(OnResponse)));
        }

        public void SaveValue(string id, object val)
        {
            uint code = 0x00000000;
            ushort rUint = 0x0000;
            bool res = RcpPlusValue.ParseControlId(id, ref code, ref rUint);
            if (!res)
            {
                return;
            }

            // Converts the parsed opcode to its write form, and the answer arrives in OnResponse
            // whether it succeeds or fails.
            m_device.WriteDeviceValue(
                (RcpPlus.OpCode)RcppDevice.ConvertOpCodeToWriteRUint(code), rUint, val,
                new ValueOptions(new Device.ValueResponseEvent(OnResponse)));
        }

        /// <summary>
        /// Reached from CheckSave once a stage's writes are all confirmed; it does nothing until
        /// the device has confirmed that editing is running.
        /// </summary>
        private void ProcessSaveValues()
        {
            if (m_configEditingMode != ConfigEditingMode.Run)
            {
                return;
            }

            switch (m_saveValuesMode)
            {
                // Writes mode value 1 for the current line, and its response sets AnalysisType and
                // leads back here.
                case SaveValuesMode.ViprocMode:
                    m_saveValuesMode = SaveValuesMode.ViprocModeWait;
                    m_sendRequestDone = false;
                    m_valuesToSave = 0;
                    m_savedCount = 0;
                    m_rwError = 0;
                    ++m_valuesToSave;
                    SaveValue(RcppUtil.ConvertValueID(ViprocMode, m_lineID), (byte)1);
                    m_sendRequestDone = true;
                    break;
                // Waits one second on m_sendTimer before ProcessSaveValuesSecondary writes the
                // tagged config.
                case SaveValuesMode.AnalysisType:
                    m_saveValuesMode = SaveValuesMode.AnalysisTypeWait;
                    m_sendTimer.Interval = 1000;
                    m_sendTimer.Start();
                    break;
                // Also waits one second before the line is finished or the next one starts.
                case SaveValuesMode.Done:
                    m_sendTimer.Interval = 1000;
                    m_sendTimer.Start();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs from SendTimer_Elapsed on a timer thread.
        /// </summary>
        private void ProcessSaveValuesSecondary()
        {
            switch (m_saveValuesMode)
            {
                case SaveValuesMode.AnalysisTypeWait:
                    m_sendRequestDone = false;
                    m_valuesToSave = 0;
                    m_savedCount = 0;
                    m_rwError = 0;
                    // The tagged config, built with argument 1, gets "viproc" converted to a
                    // 32-length array, the default alarm mask and ten zero bytes; ViprocParams
                    // also gets ten zero bytes.
                    var almVca = new VcaConfigAlarmBitMask();
                    var viptag = new ViprocTaggedConfig(1);
                    viptag.AddItem(0x804, Utility.ConvertArray.FromString("viproc", 32));
                    viptag.AddItem(0xA23, almVca.Mask);
                    viptag.AddItem(0xA1B, new byte[10]);
                    // Two writes are issued, so each response compares m_savedCount against 2
                    // before it marks the stage Done.
                    ++m_valuesToSave;
                    SaveValue(RcppUtil.ConvertValueID(ViprocTaggedConfig, m_lineID), viptag.GetByteArray());
                    ++m_valuesToSave;
                    SaveValue(RcppUtil.ConvertValueID(ViprocParams, m_lineID), new byte[10]);
                    m_sendRequestDone = true;
                    break;
                case SaveValuesMode.Done:
                    if (m_lineID == m_videoInputCount)
                    {
                        SendDoneEvent(true);
                        break;
                    }

                    // The stop command for the current line goes out before m_lineID advances.
                    // Then m_configEditingMode and m_msgLock are reset here, so the start command
                    // for the new line is sent at once rather than after the stop response.
                    m_saveValuesMode = SaveValuesMode.ViprocMode;
                    m_configEditingTimer.Stop();
                    m_msgLock = false;
                    SwitchViprocConfigEditing(ConfigEditingMode.Idle);
                    ++m_lineID;
                    m_sendRequestDone = false;
                    m_valuesToSave = 0;
                    m_savedCount = 0;
                    m_rwError = 0;
                    m_sendRequestDone = true;
                    m_configEditingMode = ConfigEditingMode.Idle;
                    m_msgLock = false;
                    SwitchViprocConfigEditing(ConfigEditingMode.Run);
                    m_configEditingTimer.Start();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Switches editing off and stops the editing timer before it raises done.
        /// </summary>
        private void SendDoneEvent(bool succeeded)
        {
            SwitchViprocConfigEditing(ConfigEditingMode.Idle);
            m_configEditingTimer.Stop();
            if (done != null)
            {
                done(this, succeeded);
            }
        }

        /// <summary>
        /// On the timer path this re-applies the last requested mode: while running it sends the
        /// continue command, and after a failed start it sends the start again.
        /// </summary>
        private void SwitchViprocConfigEditing()
        {
            SwitchViprocConfigEditing(m_configTargetMode);
        }

        private void SwitchViprocConfigEditing(ConfigEditingMode mode)
        {
            // Returns early once disposed or while another editing command awaits its answer.
            if (m_disposed || m_msgLock)
            {
                return;
            }

            m_configTargetMode = mode;
            if (mode == ConfigEditingMode.Run)
            {
                if (m_configEditingMode == ConfigEditingMode.Idle)
                {
                    m_msgLock = true;
                    SaveValue(RcppUtil.ConvertValueID(StartViprocConfigEditing, m_lineID), m_configViprocMode);
                }
                else
                {
                    m_msgLock = true;
                    SaveValue(RcppUtil.ConvertValueID(ContViprocConfigEditing, m_lineID), m_configViprocMode);
                }
            }
            else if (mode == ConfigEditingMode.Idle)
            {
                // A request for Idle while the device is already idle sends nothing.
                if (m_configEditingMode == ConfigEditingMode.Run)
                {
                    m_msgLock = true;
                    SaveValue(RcppUtil.ConvertValueID(StopViprocConfigEditing, m_lineID), m_configViprocMode);
                }
            }
        }

        /// <summary>
        /// If all writes of the stage are confirmed, the next stage runs. If confirmed plus failed
        /// equals the writes issued, the item fails. For example, with two writes, one confirmed
        /// and one failed gives 1+1 equal to 2, so the item fails.
        /// </summary>
        private void CheckSave()
        {
            if (m_savedCount == m_valuesToSave && m_sendRequestDone)
            {
                m_savedCount = 0;
                ProcessSaveValues();
            }
            else if (m_savedCount + m_rwError == m_valuesToSave && m_sendRequestDone)
            {
                SendDoneEvent(false);
            }
        }

        /// <summary>
        /// This is the one callback for every read and write issued here, and vo.Error chooses the
        /// error path.
        /// </summary>
        private void OnResponse(string id, object val, ValueOptions vo)
        {
            if (vo.Error)
                RcpPlusRWError(id, val, vo);
            else
                RcpPlusValueWritten(vo.Device, id, vo);
        }

        private void RcpPlusValueWritten(Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice source, string id,
            ValueOptions vo)
        {
            if (m_disposed)
            {
                return;
            }

            if (vo == null)
            {
                return;
            }

            switch (RcppUtil.ConvertValueToReadAndIDTo0(id))
            {
                // A confirmed start drives the stage machine through CheckSave, while stop and
                // continue only update state.
                case StartViprocConfigEditing:
                    m_configEditingMode = ConfigEditingMode.Run;
                    m_msgLock = false;
                    CheckSave();
                    break;
                case StopViprocConfigEditing:
                    m_configEditingMode = ConfigEditingMode.Idle;
                    m_msgLock = false;
                    break;
                case ContViprocConfigEditing:
                    m_configEditingMode = ConfigEditingMode.Run;
                    m_msgLock = false;
                    break;
                case ViprocMode:
                    // Set before CheckSave so that ProcessSaveValues enters the tagged-config
                    // stage.
                    m_saveValuesMode = SaveValuesMode.AnalysisType;
                    ++m_savedCount;
                    CheckSave();
                    break;
                // The two default-config writes mark Done; CheckSave then arms the send timer
                // so the Done stage runs.
                case ViprocTaggedConfig:
                    ++m_savedCount;
                    if (m_savedCount == m_valuesToSave && m_sendRequestDone)
                    {
                        m_saveValuesMode = SaveValuesMode.Done;
                    }

                    CheckSave();
                    break;
                case ViprocParams:
                    ++m_savedCount;
                    if (m_savedCount == m_valuesToSave && m_sendRequestDone)
                    {
                        m_saveValuesMode = SaveValuesMode.Done;
                    }

                    CheckSave();
                    break;
                // Any other id only re-checks the counters.
                default:
                    CheckSave();
                    break;
            }
        }

        private void RcpPlusRWError(string id, object val, ValueOptions vo)
        {
            if (m_disposed)
            {
                return;
            }

            if (vo == null)
            {
                return;
            }

            var id0 = RcppUtil.ConvertValueToReadAndIDTo0(id);
            switch (id0)
            {
                // A failed editing command only releases the lock, and the next editing-timer tick
                // sends it again.
                case StartViprocConfigEditing:
                case StopViprocConfigEditing:
                case ContViprocConfigEditing:
                    m_msgLock = false;
                    break;
                // A failed stage write counts as an error, and once every write of the stage has
                // answered, CheckSave reports failure.
                case ViprocMode:
                case ViprocTaggedConfig:
                case ViprocParams:
                    m_rwError++;
                    CheckSave();
                    break;
                default:
                    break;
            }
        }

        private void ConfigEditingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            SwitchViprocConfigEditing();
        }

        /// <summary>
        /// Stops first because the timer repeats by default, then runs the delayed stage for
        /// AnalysisTypeWait or Done.
        /// </summary>
        private void SendTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            m_sendTimer.Stop();
            switch (m_saveValuesMode)
            {
                case SaveValuesMode.AnalysisTypeWait:
                case SaveValuesMode.Done:
                    ProcessSaveValuesSecondary();
                    break;
                default:
                    break;
            }
        }
    }
}
