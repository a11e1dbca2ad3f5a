/*
 * Loads, shows and saves per-band audio alarm settings (trigger levels, band enables,
 * sensitivities, alarm on/off and name) for one audio processing line across every targeted
 * device. LoadValues issues two reads per device. AddValue counts the replies, and once all have
 * arrived without error, InitGuiValues merges the stored configs into the two equalizer controls
 * and the control becomes Loaded. With exactly one target device it also subscribes to alarm
 * messages, polls live levels on a 100 ms timer and connects an audio receiver, which Freeze stops
 * and restarts. SaveValues writes the edited config back to each device, and the name too when it
 * changed.
 */
using Ixdalin.VideoSDK.AudioLib;
using System.Collections.Generic;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Controls;
using System.Linq;
using System.Text;
using System;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class AudioAlarm : DynControlManager<GuiControl>, IMessageConsumer
    {
        public class DeviceValueCollection : DeviceValueCollectionBase<ValueCollection>
        {
        }

        /// <summary>
        /// Holds one device's parsed audio processing configs, keyed by line number.
        /// </summary>
        public class ValueCollection : ValueCollectionBase
        {
            public Dictionary<ushort, ConfAuprocConfig> AuprocConfig = new Dictionary<ushort, ConfAuprocConfig>();

            /// <summary>
            /// Stores or replaces the config for a line, so a repeated read keeps only the newest
            /// reply.
            /// </summary>
            public void AddConfAuprocConfig(ushort line, ConfAuprocConfig config)
            {
                if (AuprocConfig.ContainsKey(line))
                {
                    AuprocConfig[line] = config;
                    return;
                }
                AuprocConfig.Add(line, config);
            }

            /// <summary>
            /// Returns null rather than throwing when no config was stored for the line.
            /// </summary>
            public ConfAuprocConfig GetAuprocConfig(ushort line)
            {
                if (AuprocConfig.TryGetValue(line, out var value))
                {
                    return value;
                }
                return null;
            }
        }

        /// <summary>
        /// Ids of the two slave controls that LoadValues, SaveValues and AddValue look up through
        /// GetSlave.
        /// </summary>
        public new class CIDs
        {
            public const string Name = "name";

            public const string Active = "active";
        }

        /// <summary>
        /// The same one-opcode array is passed to SubscribeMessage and UnSubscribeMessage, so the
        /// set added and the set removed match.
        /// </summary>
        public OpCode[] CONF_AUPROC_ALARM_SUBSCRIPTION = new OpCode[1] { RcppOpCodes.CONF_AUPROC_ALARM };

        private DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();

        /// <summary>
        /// Shared by all instances and built lazily by GetClassInfo.
        /// </summary>
        private static ClassInfo m_classInfo;

        private AudioReceiver m_audioReceiver;

        private Timer m_timer;

        /// <summary>
        /// Gates level polling in OnUpdate; only InitGuiValues sets it, to true when exactly one
        /// device is targeted.
        /// </summary>
        private bool m_running;

        /// <summary>
        /// Every per-band array and loop in this class uses this count.
        /// </summary>
        public const int BandsCount = 14;

        public override ClassInfo ClassInfo => GetClassInfo();

        /// <summary>
        /// Line number used for every read, write and message filter; it is 1 when no index control
        /// is attached, otherwise IdIndex cast to ushort.
        /// </summary>
        private ushort Line
        {
            get
            {
                ushort result = 1;
                if (IndexCtrl != null)
                {
                    result = (ushort)IndexCtrl.IdIndex;
                }
                return result;
            }
        }

        public bool SingleDevice => base.Info.IDynParentControl.IResourceView.Targets.Devices.Count() == 1;

        /// <summary>
        /// First throws on an empty target list, so the callers here use Device only after checking
        /// SingleDevice or m_running.
        /// </summary>
        public IDevice Device => base.Info.IDynParentControl.IResourceView.Targets.Devices.First();

        public new static string tr(string text)
        {
            return Translator.Translate("AudioAlarm", text);
        }

        /// <summary>
        /// Layout factory: a "master" attribute equal to "true" in any letter case yields an
        /// AudioAlarmValueMap instead of this control.
        /// </summary>
        public static IDynControl CreateDynControl(Attributes a)
        {
            if (a.TryGetValue("master", out var value) && value.Equals(bool.TrueString, StringComparison.InvariantCultureIgnoreCase))
            {
                return new AudioAlarmValueMap();
            }
            return new AudioAlarm(a);
        }

        public new static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("audioalarm");
                m_classInfo.SetProperties(DCProperties.UserPrivileges);
                m_classInfo.createControl = CreateDynControl;
            }
            return m_classInfo;
        }

        /// <summary>
        /// Every check and value change on both equalizers marks the control as changed. The timer
        /// is created here but started only by LoadValues or Freeze(false).
        /// </summary>
        public AudioAlarm(Attributes attributes)
        {
            m_control = new GuiControl();
            base.SupportAutoSave = false;
            DControl.EqualizerTrigger.OnCheckChanged += EqualizerTrigger_OnCheckChanged;
            DControl.EqualizerTrigger.OnValueChanged += OnValueChanged;
            DControl.EqualizerSensitivity.OnValueChanged += OnValueChanged;
            m_timer = new Timer();
            m_timer.Interval = 100;
            m_timer.Tick += OnUpdate;
            m_audioReceiver = new AudioReceiver();
        }

        public override void Dispose()
        {
            // Freezing first unsubscribes and stops the timer, when there is a single device,
            // before the receiver is disposed.
            Freeze(on: true);
            m_audioReceiver?.Dispose();
            base.Dispose();
        }

        public override void LoadValues()
        {
            SetState(ControlState.Loading);
            GetSlave("active").Reset();
            GetSlave("name").Reset();
            // Two replies are expected per device, config and name; with 3 devices the target is
            // 6, and Loaded is reached only when ReceivedCount hits 6 without an error.
            base.m_requestCount = base.Info.IDynParentControl.IResourceView.Targets.Devices.Count() * 2;
            ReceivedCount = 0;
            foreach (IDevice device in base.Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                device.ReadDeviceValue(RcppOpCodes.CONF_AUPROC_CONFIG_r, Line, new ValueOptions(this));
                device.ReadDeviceValue(RcppOpCodes.CONF_AUPROC_NAME_r, Line, new ValueOptions(this));
            }
            // Subscription and timer start right after the reads are sent, but polling stays idle
            // until InitGuiValues sets m_running.
            if (SingleDevice)
            {
                Device.SubscribeMessage(this, CONF_AUPROC_ALARM_SUBSCRIPTION, base.Info.IDynParentControl.Sync);
                m_timer.Start();
            }
            if (SingleDevice)
            {
                // Disconnect comes before Connect so that a reload does not leave an earlier
                // connection open.
                m_audioReceiver.Disconnect();
                m_audioReceiver.Connect(Device.URL, Line);
            }
        }

        public override void Reset()
        {
            base.Reset();
            // Drops the cached per-device configs so the next load starts from empty.
            m_deviceValueCollection.Clear();
        }

        /// <summary>
        /// Folds each device's config into one container per band, then pushes the result to the
        /// equalizers. When a container reports MultipleValue, that band is marked Multiple with
        /// value 0 and its checkbox becomes indeterminate.
        /// </summary>
        private void InitGuiValues()
        {
            ByteValueContainer[] triggerLevels = new ByteValueContainer[BandsCount];
            BoolValueContainer[] bandsEnabled = new BoolValueContainer[BandsCount];
            ByteValueContainer[] sensitivities = new ByteValueContainer[BandsCount];
            for (int i = 0; i < BandsCount; i++)
            {
                triggerLevels[i] = new ByteValueContainer();
                bandsEnabled[i] = new BoolValueContainer();
                sensitivities[i] = new ByteValueContainer();
            }
            foreach (IDevice device in base.Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                ValueCollection valueCollection = m_deviceValueCollection.CreateAddValueCollection(device);
                // The indexer throws if a device's config for Line is missing; this runs only
                // after every config reply was stored.
                ConfAuprocConfig confAuprocConfig = valueCollection.AuprocConfig[Line];
                for (int i = 0; i < BandsCount; i++)
                {
                    triggerLevels[i].Value = confAuprocConfig.TriggerLevels[i];
                    // A band counts as enabled when its trigger level is nonzero: level 0 gives
                    // unchecked, level 37 gives checked.
                    bandsEnabled[i].Value = confAuprocConfig.TriggerLevels[i] > 0;
                    sensitivities[i].Value = confAuprocConfig.Sensitivities[i];
                }
            }
            CheckState[] checkStates = new CheckState[BandsCount];
            for (int j = 0; j < BandsCount; j++)
            {
                DControl.EqualizerTrigger.Items[j].Multiple = triggerLevels[j].MultipleValue;
                DControl.EqualizerTrigger.Items[j].Value = (triggerLevels[j].MultipleValue ? ((byte)0) : triggerLevels[j].Value);
                if (bandsEnabled[j].MultipleValue)
                {
                    checkStates[j] = CheckState.Indeterminate;
                }
                else
                {
                    checkStates[j] = (bandsEnabled[j].Value ? CheckState.Checked : CheckState.Unchecked);
                }
                DControl.EqualizerSensitivity.Items[j].Multiple = sensitivities[j].MultipleValue;
                DControl.EqualizerSensitivity.Items[j].Value = (sensitivities[j].MultipleValue ? ((byte)0) : sensitivities[j].Value);
            }
            DControl.EqualizerTrigger.CalcAverageTriggerLevel();
            DControl.EqualizerTrigger.CheckState = checkStates;
            // Clears the alarm flags; MessageReceived sets them again from incoming alarm
            // messages.
            DControl.EqualizerTrigger.Flags = 0;
            DControl.EqualizerSensitivity.CalcAverageTriggerLevel();
            // Live level polling begins only here, and only for a single device.
            m_running = SingleDevice;
        }

        public override void SaveValues()
        {
            SetState(ControlState.Saving);
            base.SavedCount = 0;
            // An unchanged name becomes empty and is not written. An unchanged active value
            // becomes -1 and leaves AlarmOn as read; a changed "0" clears AlarmOn and any other
            // non-negative value sets it.
            string name = (GetSlave("name").IsValueChanged ? GetSlave("name").ValueString : string.Empty);
            int i = (GetSlave("active").IsValueChanged ? GuardedConvert.ToInt32(GetSlave("active").ValueString) : (-1));
            // One config write per device, plus one name write when a name is set: 2 devices with
            // a new name give 4.
            base.m_requestCount = base.Info.IDynParentControl.IResourceView.Targets.Devices.Count() * (string.IsNullOrEmpty(name) ? 1 : 2);
            foreach (IDevice device in base.Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                ValueCollection valueCollection = m_deviceValueCollection.CreateAddValueCollection(device);
                if (valueCollection.AuprocConfig.TryGetValue(Line, out var value))
                {
                    // Copies the GUI values into the cached config object, which CreateConfig then
                    // serializes for the write.
                    DControl.EqualizerTrigger.UpdateConfig(value);
                    DControl.EqualizerSensitivity.UpdateConfig(value);
                    if (i >= 0)
                    {
                        value.AlarmOn = i != 0;
                    }
                    device.WriteDeviceValue(RcppOpCodes.CONF_AUPROC_CONFIG_w, Line, value.CreateConfig(), new ValueOptions(this));
                    if (!string.IsNullOrEmpty(name))
                    {
                        device.WriteDeviceValue(RcppOpCodes.CONF_AUPROC_NAME_w, Line, name, new ValueOptions(this));
                    }
                }
            }
        }

        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            // Replies that arrive while frozen are dropped and not counted.
            if (State == ControlState.Freeze)
            {
                return;
            }
            ValueCollection valueCollection = m_deviceValueCollection.CreateAddValueCollection(vo.Device);
            // Three reply kinds arrive here: live band levels, the stored config and the name.
            if (RcppUtil.IsEqualTag(id, RcppOpCodes.CONF_AUPROC_MEL))
            {
                byte[] levels = (byte[])val;
                if (levels != null)
                {
                    DControl.EqualizerTrigger.Levels = levels;
                    // Live level replies do not count toward the load total and return early, so
                    // polling never enters or re-enters the loaded state.
                    return;
                }
                else
                {
                    ReadWriteError = true;
                }
            }
            else if (RcppUtil.IsEqualTag(id, RcppOpCodes.CONF_AUPROC_CONFIG_r))
            {
                byte[] config = (byte[])val;
                if (config != null)
                {
                    valueCollection.AddConfAuprocConfig(Line, new ConfAuprocConfig(config));
                    // Feeds the active slave "1" or "0" from the parsed alarm flag.
                    GetSlave("active").AddValue(string.Empty, valueCollection.GetAuprocConfig(Line).AlarmOn ? "1" : "0");
                    ReceivedCount++;
                }
                else
                {
                    ReadWriteError = true;
                }
            }
            else if (RcppUtil.IsEqualTag(id, RcppOpCodes.CONF_AUPROC_NAME_r))
            {
                if (val != null)
                {
                    GetSlave("name").AddValue(string.Empty, val.ToString());
                    ReceivedCount++;
                }
                else
                {
                    ReadWriteError = true;
                }
            }
            // A single null reply sets ReadWriteError and keeps the control from reaching Loaded.
            if (ReceivedCount == m_requestCount && !ReadWriteError)
            {
                InitGuiValues();
                SetState(ControlState.Loaded);
            }
        }

        /// <summary>
        /// Fires every 100 ms. Each level request is answered in AddValue under CONF_AUPROC_MEL.
        /// </summary>
        private void OnUpdate(object sender, EventArgs e)
        {
            if (m_running)
            {
                Device.ReadDeviceValue(RcppOpCodes.CONF_AUPROC_MEL, Line, GetValueOptions());
            }
        }

        protected override void OnValueChanged(IDynControl iDynControl)
        {
            base.OnValueChanged(iDynControl);
            SetValueChanged();
        }

        /// <summary>
        /// Matches the equalizer value event signature; the threshold and band are ignored.
        /// </summary>
        private void OnValueChanged(int threshold, int band)
        {
            SetValueChanged();
        }

        private void EqualizerTrigger_OnCheckChanged(object sender, EventArgs e)
        {
            SetValueChanged();
        }

        /// <summary>
        /// Produces "trigger name: value, sensitivity name: value"; the setter discards its input.
        /// </summary>
        public override string GuiValue
        {
            get
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.AppendFormat("{0}: {1}, ", DControl.EqualizerTrigger.Name, DControl.EqualizerTrigger.ToString());
                stringBuilder.AppendFormat("{0}: {1}", DControl.EqualizerSensitivity.Name, DControl.EqualizerSensitivity.ToString());
                return stringBuilder.ToString();
            }
            set
            {
            }
        }

        public override void RWError(string id, ValueOptions vo)
        {
            // Level read errors are swallowed so that polling failures raise no messages, and
            // errors raised while frozen are dropped as well.
            if (State != ControlState.Freeze && !RcppUtil.IsEqualTag(id, RcppOpCodes.CONF_AUPROC_MEL))
            {
                AddErrorMessage(vo.ErrorMessage);
            }
        }

        /// <summary>
        /// Subscription and timer are touched only with a single device, but the receiver is
        /// disconnected or reconnected in every case.
        /// </summary>
        public override void Freeze(bool on)
        {
            base.Freeze(on);
            if (SingleDevice)
            {
                if (on)
                {
                    Device.UnSubscribeMessage(this, CONF_AUPROC_ALARM_SUBSCRIPTION);
                    m_timer.Stop();
                }
                else
                {
                    Device.SubscribeMessage(this, CONF_AUPROC_ALARM_SUBSCRIPTION, base.Info.IDynParentControl.Sync);
                    m_timer.Start();
                }
            }
            if (on)
            {
                m_audioReceiver.Disconnect();
            }
            else
            {
                m_audioReceiver.Connect();
            }
        }

        public void MessageReceived(IDevice device, OpCode opCode, ushort num, object val)
        {
            // Only alarm messages for this line count. Bytes 2 and 3 form a 16-bit flags value,
            // high byte first: 0x01 and 0x02 give 0x0102, which is 258.
            if (opCode == RcppOpCodes.CONF_AUPROC_ALARM && num == Line)
            {
                byte[] array = (byte[])val;
                DControl.EqualizerTrigger.Flags = ((array[2] << 8) | array[3]);
            }
        }
    }
}
