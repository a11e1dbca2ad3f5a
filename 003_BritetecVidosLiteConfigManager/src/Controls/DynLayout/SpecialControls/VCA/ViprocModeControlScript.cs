/*
 * Drives the script-based VCA mode, in which a trigger input chooses which of two VCA
 * configurations applies, and the panel shows whether the device is running the matching one. The
 * constructor reads the device's input counts, looks up the layout controls, fills the trigger and
 * configuration combo boxes, and binds four of them to variables of a DynBoolEngineScript that
 * loads and saves their values. Pin states and the current profile arrive through AddValue or
 * MessageReceived and meet in SetInputPinState, which sets the check icons. LoadAlarmState asks
 * the device for the state of whichever input is selected. Kill unhooks the events and releases
 * the parent.
 */
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using System;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Text;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Resources;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.VideoSDK.Live;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Logging;
using static Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.VCA;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA.Tags;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    public class ViprocModeControlScript : IViprocModeControl
    {
        /// <summary>
        /// These are the layout keys of the controls that take part in the script; only these
        /// controls get the change handler, the request count and Reset.
        /// </summary>
        private static string[] s_scriptControls = { "Trigger", "TriggerActive", "TriggerInactive", "Delay" };

        private TabPageVideo m_parent;
        private int m_id;
        private DynBoolEngineScript m_dynBoolEngineScript;
        AlarmStateHandler m_alarmStateHandler;

        /// <summary>
        /// This is true while the constructor runs, so value changes raised during setup neither
        /// trigger reloads nor mark the page as changed.
        /// </summary>
        private bool m_init;
        private bool m_active;
        /// <summary>
        /// This holds the last reported operation profile, which is compared with the active and
        /// inactive configuration selections.
        /// </summary>
        private int m_config;
        /// <summary>
        /// This holds the last reported state of the selected trigger input. It is kept across
        /// profile updates, so a profile change repaints the icon for the state already known.
        /// </summary>
        private bool m_trigger;
        private int m_inputCount = 0;
        /// <summary>
        /// The value stays 4 when the device offers no common capability list; otherwise it is
        /// taken from that list and capped at 4.
        /// </summary>
        private int m_virtualInputCount = 4;

        DynPictureBox m_alarmStatus;
        DynComboBox m_comboBoxInputState;
        DynComboBox m_comboBoxInputInactive;
        DynComboBox m_comboBoxInputActive;
        DynSlider m_sliderDelay;
        DynImageButton m_default;
        DynPictureBox m_pictureBoxTriggerActive;
        DynPictureBox m_pictureBoxTriggerInactive;

        private List<IDynControl> m_controls;

        public int ID => m_id;

        /// <summary>
        /// The list is built from the control fields on first read, so it must not be read before
        /// the constructor has assigned them; later changes to those fields are not picked up.
        /// </summary>
        IEnumerable<IDynControl> Controls
        {
            get
            {
                if (m_controls == null)
                {
                    m_controls = new List<IDynControl>
                    {
                        m_alarmStatus,
                        m_comboBoxInputState,
                        m_comboBoxInputInactive,
                        m_comboBoxInputActive,
                        m_sliderDelay,
                        m_default,
                        m_pictureBoxTriggerActive,
                        m_pictureBoxTriggerInactive
                    };
                }
                return m_controls;
            }
        }

        private bool m_enabled = true;

        /// <summary>
        /// false marks every control as always disabled, and true makes them usable again.
        /// </summary>
        public bool Enabled
        {
            set
            {
                m_enabled = value;
                foreach (IDynControl idc in Controls)
                {
                    idc.AlwaysDisabled = !m_enabled;
                }
            }
        }

        /// <summary>
        /// This setter uses m_parent, so it has to run before Kill clears the parent.
        /// </summary>
        bool Visible
        {
            set
            {
                foreach (IDynControl idc in Controls)
                {
                    m_parent.VCAControl.SetControlRowVisible(idc, value);
                }
            }
        }

        string tr(string text)
        {
            return Translator.Translate(nameof(ViprocModeControlScript), text);
        }

        /// <summary>
        /// Builds the trigger combo's value map with gapless numbers: physical inputs first, then
        /// virtual ones, then day/night if the first device reports that feature. With 2 physical
        /// and 4 virtual inputs the map is 0=Alarm input 1, 1=Alarm input 2, 2 to 5 = Virtual alarm
        /// input 1 to 4, and 6=Day/night.
        /// </summary>
        string ValueMapInputState()
        {
            bool dayNightSwitch = false;
            ImagePipeFeaturesCollection fc = null;

            // Only the first device is consulted. If it lacks this capability or feature item 1,
            // the day/night entry is left out.
            if (m_parent.VCAControl.SharedSettings.Targets.Devices.First().Capabilities.TryGetRcpp(out ConfDeviceCapabilities cc))
            {
                fc = cc.ImagePipeFeaturesCollection;
            }
            ImagePipeFeatures data = fc?.GetItem(1);
            if (data != null)
            {
                dayNightSwitch = data.DayNightSwitch;
            }

            StringBuilder sb = new StringBuilder();
            int value = 0;
            for (int i = 1; i <= m_inputCount; i++)
            {
                if (sb.Length > 0)
                {
                    sb.Append('|');
                }
                sb.Append(value);
                sb.Append('=');
                sb.Append(tr("Alarm input"));
                sb.Append(' ');
                sb.Append(i);
                ++value;
            }
            for (int i = 1; i <= m_virtualInputCount; i++)
            {
                if (sb.Length > 0)
                {
                    sb.Append('|');
                }
                sb.Append(value);
                sb.Append('=');
                sb.Append(tr("Virtual alarm input"));
                sb.Append(' ');
                sb.Append(i);
                ++value;
            }
            if (dayNightSwitch)
            {
                if (sb.Length > 0)
                {
                    sb.Append('|');
                }
                sb.Append(value);
                sb.Append('=');
                sb.Append(tr("Day/night"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Joins the parent's configuration names as key=name pairs separated by '|', the same
        /// format ValueMapInputState produces.
        /// </summary>
        string ViprocConfigNameValueMap()
        {
            StringBuilder sb = new StringBuilder();
            var parent = m_parent;
            foreach (var kvp in parent.GetViprocConfigNameList())
            {
                if (sb.Length > 0)
                {
                    sb.Append('|');
                }
                sb.Append(kvp.Key);
                sb.Append('=');
                sb.Append(kvp.Value);
            }
            return sb.ToString();
        }

        /// <summary>
        /// This version expects a parent with a VCA control and does not set RequestCount. A
        /// missing or mistyped slave still yields a new T, never null.
        /// </summary>
        T GetControl<T>(string key) where T : class, new()
        {
            IDynControl idc = m_parent.VCAControl.GetSlave(key);
            T result = idc as T;
            if (result == null || idc.Control == null)
            {
                result = new T();
            }
            return result;
        }

        /// <summary>
        /// Yields the slaves found for the script keys and skips missing ones. The parent is
        /// checked at every step because the sequence is lazy and may be enumerated after Kill has
        /// cleared it, in which case it ends early.
        /// </summary>
        private IEnumerable<IDynControl> ScriptChildControls()
        {
            foreach (string key in s_scriptControls)
            {
                if (m_parent == null || m_parent.VCAControl == null)
                {
                    yield break;
                }
                IDynControl idc = m_parent.VCAControl.GetSlave(key);
                if (idc != null)
                {
                    yield return idc;
                }
            }
        }

        public ViprocModeControlScript(TabPageVideo parent, int id)
        {
            m_parent = parent;
            m_id = id;
            m_init = true;

            var eX = m_parent.VCAControl.SharedSettings.Targets.Cameras.Count();
            // The first device, and later the first camera, are used without null checks, so the
            // targets must contain at least one of each.
            var dev = m_parent.VCAControl.SharedSettings.Targets.Devices.FirstOrDefault();
            m_inputCount = dev.Capabilities.DigitalInputCount;
            if (dev.Capabilities.TryGetCommon(out ConfCapabilityList cap))
            {
                m_virtualInputCount = cap.DigitalVirtualInputCount;
                if (m_virtualInputCount > 4)
                {
                    m_virtualInputCount = 4;
                }
            }

            m_alarmStatus = GetControl<DynPictureBox>("AlarmStatus");
            m_comboBoxInputState = GetControl<DynComboBox>("Trigger");
            m_comboBoxInputActive = GetControl<DynComboBox>("TriggerActive");
            m_comboBoxInputInactive = GetControl<DynComboBox>("TriggerInactive");
            m_sliderDelay = GetControl<DynSlider>("Delay");
            m_default = GetControl<DynImageButton>("Defaults");
            m_pictureBoxTriggerActive = GetControl<DynPictureBox>("TriggerActiveIcon");
            m_pictureBoxTriggerInactive = GetControl<DynPictureBox>("TriggerInactiveIcon");

            // The Defaults button resets the script controls to default selections through
            // DisabledControlCover_Click.
            m_default.valueChanged += DisabledControlCover_Click;
            m_default.AlwaysDisabled = false;
            foreach (IDynControl idc in ScriptChildControls())
            {
                idc.valueChanged += OnValueChanged;
            }

            m_sliderDelay.AlwaysDisabled = false;
            m_sliderDelay.DefaultValue = "1";

            // The trigger combo gets the input map, while the active and inactive combos share the
            // configuration-name map.
            m_comboBoxInputState.SetValueMap(ValueMapInputState());
            m_comboBoxInputActive.SetValueMap(ViprocConfigNameValueMap());
            m_comboBoxInputInactive.SetValueMap(ViprocConfigNameValueMap());

            m_alarmStateHandler = new AlarmStateHandler();
            m_alarmStateHandler.LabelAlarm = m_alarmStatus;
            m_alarmStateHandler.SetAlarmLabel(AlarmStateHandler.State.OFF);
            m_alarmStateHandler.Init(m_parent.VCAControl.SharedSettings.Targets.Cameras);

            m_dynBoolEngineScript = new DynBoolEngineScript();
            // The script gets a detached config node with the audit attribute set to false, and it
            // takes its CID and parent control from the VCA control.
            m_dynBoolEngineScript.Info.ConfigXmlNode = new ConfigXmlNode(null);
            m_dynBoolEngineScript.Info.ConfigXmlNode.SetAttribute(LogicDynTabPage.AuditAttribute, bool.FalseString);
            m_dynBoolEngineScript.Info.AbsoluteCID = m_parent.VCAControl.Info.ToAbsoluteCID("BoolEngineScript");
            m_dynBoolEngineScript.NumberOfAlarmInputs = m_inputCount;
            m_dynBoolEngineScript.NumberOfVirtualAlarmInputs = m_virtualInputCount;
            m_dynBoolEngineScript.Info.IDynParentControl = m_parent.VCAControl.Info.IDynParentControl;
            foreach (IDynControl idc in ScriptChildControls())
            {
                idc.RequestCount = eX;
            }

            var cam = m_parent.VCAControl.SharedSettings.Targets.Cameras.FirstOrDefault();
            // Each control is bound to a script variable indexed by the first camera's ID. The two
            // configuration slots append 1 or 2 to that ID, so camera 3 gives VCAConfiguration[31]
            // for active and VCAConfiguration[32] for inactive.
            m_dynBoolEngineScript.RegisterControl(m_comboBoxInputState, null, $"vca.InputID[{cam.ID.ToString()}]");
            m_dynBoolEngineScript.RegisterControl(m_comboBoxInputActive, null, $"vca.VCAConfiguration[{cam.ID.ToString()}1].Configuration");
            m_dynBoolEngineScript.RegisterControl(m_comboBoxInputInactive, null, $"vca.VCAConfiguration[{cam.ID.ToString()}2].Configuration");
            m_dynBoolEngineScript.RegisterControl(m_sliderDelay, null, $"vca.OperationMode[{cam.ID.ToString()}].High");

            // Requests the current profile. AddValue passes this key's value to SetInputPinState
            // as a profile update.
            m_parent.LoadValue("rcpp:0A3F0830n0", m_id);

            // Reading Controls here builds the control list, now that every field has been set.
            Visible = true;

            // From this point on, value changes are handled by OnValueChanged.
            m_init = false;
        }

        /// <summary>
        /// Updates either the trigger state or the current profile from one reported value, then
        /// repaints the two check icons. nCheck, the trigger combo's selection, decides which
        /// report counts. With 2 physical and 4 virtual inputs, selection 1 accepts only physical
        /// input 2, selection 3 only virtual input 2 (3-2+1), and 6 or more only day/night. Reports
        /// for other inputs or other opcodes return without changing anything.
        /// </summary>
        private void SetInputPinState(OpCode opcode, UInt16 num, object val)
        {
            if (val == null)
            {
                return;
            }
            int value = 0;
            try
            {
                // A value that cannot be converted to an integer is ignored.
                value = Convert.ToInt32(val);
            }
            catch
            {
                return;
            }
            int nCheck = 0;
            // An empty or unparsable selection counts as input 0.
            if (m_comboBoxInputState.ValueString.Length > 0)
            {
                try
                {
                    nCheck = Convert.ToInt32(m_comboBoxInputState.ValueString);
                }
                catch
                {
                }
            }
            // A profile report updates m_config and then repaints the icons using the trigger
            // state already stored.
            if (opcode == RM.Opcodes.VCAOperationProfile)
            {
                m_config = value;
                CmLog.Log(LoggingCategory.VCA, "Current profile: " + value.ToString());
            }
            else if (opcode == RM.Opcodes.VCADINState)
            {
                if (nCheck < m_inputCount && nCheck + 1 == num)
                {
                    m_trigger = value == 1;
                }
                else
                {
                    return;
                }
            }
            else if (opcode == RM.Opcodes.VCAVirtualAlarmState)
            {
                if (nCheck < m_inputCount + m_virtualInputCount && (nCheck - m_inputCount + 1) == num)
                {
                    m_trigger = value == 1;
                }
                else
                {
                    return;
                }
            }
            else if (opcode == RM.Opcodes.VCADayNightSwitch && nCheck >= m_inputCount + m_virtualInputCount)
            {
                m_trigger = value == 1;
            }
            else
            {
                return;
            }

            // When triggered, only the active icon is shown: the ok image if the device runs the
            // active configuration, the gray ok image otherwise. An unparsable active selection
            // compares as 0.
            if (m_trigger)
            {
                m_pictureBoxTriggerInactive.SetAttribute("image", string.Empty);
                int nActive = 0;
                try
                {
                    nActive = Convert.ToInt32(m_comboBoxInputActive.ValueString);
                }
                catch { }
                CmLog.Log(
                    LoggingCategory.VCA,
                    "Trigger active: " + m_config.ToString() + " <> " + nActive.ToString());
                m_pictureBoxTriggerActive.SetAttribute(
                    "image",
                    (m_config == nActive) ? "ok_16x16.png" : "ok_gray16x16.png");
                return;
            }

            // When not triggered, only the inactive icon is shown, using the same comparison
            // against the inactive configuration; an empty or unparsable selection counts as 0.
            m_pictureBoxTriggerActive.SetAttribute("image", string.Empty);
            int nInactive = 0;
            if (m_comboBoxInputInactive.ValueString.Length > 0)
            {
                try
                {
                    nInactive = Convert.ToInt32(m_comboBoxInputInactive.ValueString);
                }
                catch
                {
                }
            }
            CmLog.Log(
                LoggingCategory.VCA,
                "Trigger inactive: " + m_config.ToString() + " <> " + nInactive.ToString());
            m_pictureBoxTriggerInactive.SetAttribute(
                "image",
                (m_config == nInactive) ? "ok_16x16.png" : "ok_gray16x16.png");
        }

        /// <summary>
        /// Deactivating closes any flying info dialog of the script and stops LoadAlarmState from
        /// requesting values.
        /// </summary>
        public void Activate(bool active)
        {
            m_active = active;
            if (!m_active)
            {
                m_dynBoolEngineScript.CloseFlyingInfoDialog();
            }
        }

        public void AlwaysDisabled(bool disabled)
        {
        }

        /// <summary>
        /// Resets the script controls and marks the mode active. The script is given the VCA
        /// control's sID before it loads, and editing is disabled when the LockVCA restriction is
        /// set.
        /// </summary>
        public void Init()
        {
            Reset();
            m_active = true;
            m_dynBoolEngineScript.sID = m_parent.VCAControl.sID;
            m_dynBoolEngineScript.LoadValues();
            this.Enabled = (Settings.Settings.Restrictions & Settings.Settings.RestrictionFlags.LockVCA) == 0;
        }

        /// <summary>
        /// Handlers are unhooked and the rows hidden while m_parent is still set, because both
        /// ScriptChildControls and Visible need it; the parent is cleared last.
        /// </summary>
        public void Kill()
        {
            foreach (IDynControl idc in ScriptChildControls())
            {
                idc.valueChanged -= OnValueChanged;
            }

            m_default.valueChanged -= DisabledControlCover_Click;

            Visible = false;
            m_parent = null;
        }

        /// <summary>
        /// Only the script controls are reset; the status and icon pictures keep their state.
        /// </summary>
        public void Reset()
        {
            foreach (IDynControl idc in ScriptChildControls())
            {
                idc.Reset();
            }
        }

        #region IConfigDataInterface Members

        /// <summary>
        /// The four device-state keys carry an input state, the day/night state or the profile,
        /// with the number taken from the key. These values go to SetInputPinState only. Every
        /// other value goes to the script, after which LoadAlarmState requests the pin state for
        /// the current trigger selection.
        /// </summary>
        public void AddValue(string id, object val, ValueOptions vo)
        {
            if (id.StartsWith("rcpp:01C00030n"))
            {
                SetInputPinState(
                    RM.Opcodes.VCADINState,
                    (UInt16)RcppUtil.GetValueNumDescr(id),
                    val);
                return;
            }
            if (id.StartsWith("rcpp:0A8B0030n"))
            {
                SetInputPinState(
                    RM.Opcodes.VCAVirtualAlarmState,
                    (UInt16)RcppUtil.GetValueNumDescr(id),
                    val);
                return;
            }
            if (id.StartsWith("rcpp:0AA20030n"))
            {
                SetInputPinState(
                    RM.Opcodes.VCADayNightSwitch,
                    (UInt16)RcppUtil.GetValueNumDescr(id),
                    val);
                return;
            }
            if (id.StartsWith("rcpp:0A3F0830n"))
            {
                SetInputPinState(
                    RM.Opcodes.VCAOperationProfile,
                    (UInt16)RcppUtil.GetValueNumDescr(id),
                    val);
                return;
            }

            if (m_dynBoolEngineScript != null)
            {
                m_dynBoolEngineScript.AddValue(id, val, vo);
            }

            LoadAlarmState();
        }

        public bool CheckValues()
        {
            return false;
        }

        public bool IsValidData(ref string message)
        {
            return true;
        }

        /// <summary>
        /// The parent is captured up front, so the save callback still reaches it even if Kill
        /// clears the field first. The set of changed controls is a deferred query, evaluated only
        /// when OnValueSaved enumerates it.
        /// </summary>
        public void SaveValues()
        {
            var parent = m_parent;
            m_dynBoolEngineScript.sID = parent.VCAControl.sID;
            IEnumerable<IDynControl> changed = ScriptChildControls().Where(c => c.IsValueChanged);
            m_dynBoolEngineScript.SaveValues(() =>
            {
                if (parent != null)
                {
                    // After saving, the parent is told which controls changed and then reloads.
                    parent.VCAControl.OnValueSaved(changed);
                    parent.Reload();
                }
            });
        }

        public void ValueWritten(string id, ValueOptions vo)
        {
            m_dynBoolEngineScript?.ValueWritten(id, vo);
        }

        #endregion


        /// <summary>
        /// A nonzero VCA ID requests the trigger input's state again, while a null or zero ID has
        /// no effect. Pin reports go straight to SetInputPinState and VidDecDinState goes to the
        /// script. Any other opcode goes to the alarm handler for each target camera whose device
        /// and ID match the message.
        /// </summary>
        public void MessageReceived(IDevice device, OpCode opcode, UInt16 num, object val)
        {
            switch (opcode)
            {
                case RM.Opcodes.VcaId:
                    if (val != null && val.ToString() != "0")
                    {
                        LoadAlarmState();
                        return;
                    }
                    break;

                case RM.Opcodes.VCADINState:
                case RM.Opcodes.VCAVirtualAlarmState:
                case RM.Opcodes.VCADayNightSwitch:
                    SetInputPinState(opcode, num, val);
                    return;

                case RM.Opcodes.VidDecDinState:
                    if (m_dynBoolEngineScript != null)
                    {
                        m_dynBoolEngineScript.MessageReceived(device, opcode, num, val);
                    }
                    break;

                default:
                    {
                        foreach (Camera camera in m_parent.VCAControl.SharedSettings.Targets.Cameras)
                        {
                            if ((device == camera.Device) && (num == camera.ID))
                            {
                                m_alarmStateHandler?.Set(opcode, val, camera);
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Requests the state of the selected trigger input from the device. An index below
        /// m_inputCount maps to physical input index+1, the next m_virtualInputCount indices map to
        /// virtual input index-m_inputCount+1, and anything higher maps to day/night. With 2
        /// physical inputs, index 4 requests virtual input 3. Nothing is requested when the mode is
        /// inactive, when there is no parent, or when the selection does not parse.
        /// </summary>
        private void LoadAlarmState()
        {
            if (!m_active)
            {
                return;
            }
            var parent = m_parent;
            if (parent == null)
            {
                return;
            }
            // The alarm label goes back to OFF before the new request, even if the selection then
            // fails to parse.
            m_alarmStateHandler?.SetAlarmLabel(AlarmStateHandler.State.OFF);
            int input = 0;
            try
            {
                input = Convert.ToInt32(m_comboBoxInputState.ValueString);
            }
            catch
            {
                return;
            }

            if (input < m_inputCount)
            {
                parent.LoadDeviceValue("rcpp:01C00030n" + (input + 1).ToString(), m_id);
            }
            else if (input < m_inputCount + m_virtualInputCount)
            {
                parent.LoadDeviceValue("rcpp:0A8B0030n" + (input - m_inputCount + 1).ToString(), m_id);
            }
            else
            {
                parent.LoadDeviceValue("rcpp:0AA20030n0", m_id);
            }
        }

        public void VcaStateChanged(VcaConfigStates state)
        {
            // Once the VCA is configured, both the trigger state and the current profile are
            // requested again.
            if (state == VcaConfigStates.CONFIGURED)
            {
                LoadAlarmState();
                m_parent.LoadValue("rcpp:0A3F0830n0", m_id);
            }
        }

        /// <summary>
        /// Changes are ignored during construction. Otherwise both icons are cleared because they
        /// show the result for the old selection, the state of the newly selected input is
        /// requested, and the VCA page is flagged as changed.
        /// </summary>
        void OnValueChanged(IDynControl idc)
        {
            if (m_init)
            {
                return;
            }

            m_pictureBoxTriggerActive.SetAttribute("image", string.Empty);
            m_pictureBoxTriggerInactive.SetAttribute("image", string.Empty);
            LoadAlarmState();
            m_parent.VCAControl.SetValueChanged();
        }

        /// <summary>
        /// Restores defaults: trigger input 0 when the combo has items, the first configuration
        /// name for both the active and inactive slots when any names exist, and the slider
        /// minimum. Each value is flagged as changed, and all status marks are cleared.
        /// </summary>
        private void DisabledControlCover_Click(IDynControl idc)
        {
            if (m_comboBoxInputState.Items.Count > 0)
            {
                m_comboBoxInputState.ValueString = "0";
                m_comboBoxInputState.IsValueChanged = true;
            }
            Dictionary<int, string> nl = m_parent.GetViprocConfigNameList();
            if (nl.Count > 0)
            {
                m_comboBoxInputActive.ValueString = m_comboBoxInputInactive.ValueString =
                    nl.First().Key.ToString();
                m_comboBoxInputActive.IsValueChanged = true;
                m_comboBoxInputInactive.IsValueChanged = true;
            }
            m_sliderDelay.ValueString = m_sliderDelay.Minimum.ToString();
            m_sliderDelay.IsValueChanged = true;
            m_comboBoxInputState.ClearStatus(ControlStatus.Any);
            m_comboBoxInputActive.ClearStatus(ControlStatus.Any);
            m_comboBoxInputInactive.ClearStatus(ControlStatus.Any);
            m_sliderDelay.ClearStatus(ControlStatus.Any);
        }
    }
}
