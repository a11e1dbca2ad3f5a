/*
 * Edits which SNMP trap forwarders are enabled on the target devices, through one child control
 * keyed "Traps" that holds a "|"-separated list of codes. LoadValues sends one forwarder read per
 * device, and ValueForwarderDoneRead waits until every reply has arrived. InitGUI then parses each
 * device's table of 4-byte entries, each a 16-bit code and a 16-bit state. It merges the codes
 * into a value map of names and checks those whose lowest state bit is set. SaveValues sets or
 * clears that bit per entry to match the checked codes and writes each table back. The video alarm
 * state entry is hidden and left untouched when any device reports firmware at or above 0x0600.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class SnmpTraps : DynControlManager<object>
    {
        private static ClassInfo m_classInfo = null;

        /// <summary>
        /// Key of the child control that lists the traps.
        /// </summary>
        private const string CID_Traps = "Traps";

        /// <summary>
        /// Device value code under which each device's cached trap table is read in InitGUI and
        /// SaveValues.
        /// </summary>
        private const ushort SnmpTrapsCode = 0x0A11;

        private const ushort VideoAlarmStateCode = 0x01C2;

        /// <summary>
        /// Devices captured on load; SaveValues writes to this same list.
        /// </summary>
        private System.Collections.ArrayList m_devices = new System.Collections.ArrayList();

        /// <summary>
        /// Camera does not inherit this function all devices should be checked
        /// </summary>
        private bool m_videoAlarmStateEnabled = true;

        /// <summary>
        /// Set when any read callback reports a receive error; cleared at the start of each load.
        /// </summary>
        private bool m_readError;

        /// <summary>
        /// A change in any child marks the whole manager as changed.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            base.OnValueChanged(iDynControl);

            SetValueChanged();
        }

        /// <summary>
        /// access function to the translate method
        /// </summary>
        /// <param name="text">text to translate</param>
        /// <returns>translated text, depending on the current language</returns>
        private static string tr(string text)
        {
            return Translator.Translate("SnmpTraps", text);
        }

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new SnmpTraps();
        }

        /// <summary>
        /// Same as CreateDynControl, but without attributes.
        /// </summary>
        public static IDynControl CreateDynControlParams()
        {
            return new SnmpTraps();
        }

        /// <summary>
        /// The same factory is registered for both desktop and web creation.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("snmptraps");
                m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
                m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
            }
            return m_classInfo;
        }

        public SnmpTraps() : base()
        {
            // The manager has no visual control of its own; a plain object fills the base-class
            // slot.
            m_control = new object();  
        }

        public override void LoadValues()
        {
            /// Parent does not have the device list, it gets from
            /// ResourceTargets.
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null)
                return;
            Reset();
            m_devices.Clear();
            m_videoAlarmStateEnabled = true;
            m_readError = false;
            // A single device at or above 0x0600 hides the video alarm entry for all devices.
            foreach (IDevice dev in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                m_devices.Add(dev);

                /// Camera does not inherit this function all devices should be checked
                if (RcppUtil.IsDeviceFirmwareVersion(dev, ">=", 0x0600u))
                    m_videoAlarmStateEnabled = false;
            }

            BeginLoad(1);

            foreach (System.Collections.Generic.KeyValuePair<string, IDynControl> kvp in m_registeredControlsByKey)
            {
                // Each registered child expects one reply per device.
                kvp.Value.RequestCount = m_devices.Count;
            }

            // One forwarder read built from OpCode.SnmpTrapsGet is sent to each device, and the
            // replies arrive in ValueForwarderDoneRead.
            List<ForwarderValue> values = new List<ForwarderValue>()
            {
                new ForwarderValue(OpCode.SnmpTrapsGet, 0, 1, 5000, 0),
            };

            foreach (IDevice dev in m_devices)
                new ValueForwarderLoadTask(this, dev, values,
                        ValueForwarderDoneRead);

            EndLoad();
        }

        public override void SaveValues()
        {
            BeginSave();
            IDynControl control = GetSlave(CID_Traps);

            // With no child, or no change, the save reports completion at once without writing
            // anything.
            if (control == null || !control.IsValueChanged)
            {
                SendEventValueSaved();
                return;   
            }

            /// Select in the list the Available Traps.
            HashSet<ushort> snmpTrapCodeList = new HashSet<ushort>(control.ValueString.Split('|').Where(v => v != "").Select(v => Convert.ToUInt16(v)));
            

            // snmpTrapCodeList holds the checked codes parsed from the child's ValueString, for
            // example "12|34" gives {12, 34}, with empty parts dropped.
            foreach (IDevice dev in m_devices)
            {
                RcpPlusValue snmpTrapForwardValue = dev.GetDeviceValue(SnmpTrapsCode);

                if (snmpTrapForwardValue != null)
                {
                    byte[] byteArr = snmpTrapForwardValue.GetByteArray(0);

                    if (byteArr != null && byteArr.Length > 0)
                    {
                        // A table whose length is not a multiple of 4 is skipped for that device;
                        // 12 bytes, for example, gives 3 entries.
                        int nrOfEntries = byteArr.Length / 4;
                        if (byteArr.Length == (nrOfEntries * 4))
                        {
                            int targetOffset = 0;
                            /// Save the changed status of the Traps
                            for (int i = 0; i < nrOfEntries; ++i)
                            {
                                UInt16 forwarderCode = ConvertArray.ToUInt16(byteArr, targetOffset);

                                // Skips the two code bytes and the first state byte, so the bit is
                                // changed in each entry's fourth byte; the increment below then
                                // moves to the next entry.
                                targetOffset += 3;

                                // Checked codes get bit 0 set and unchecked codes have it cleared,
                                // except the video alarm entry while it is hidden, which keeps its
                                // state.
                                if (snmpTrapCodeList.Contains(forwarderCode))   // checked ?
                                {
                                    byteArr[targetOffset] |= 0b_0000_0001;
                                }
                                else if (m_videoAlarmStateEnabled || forwarderCode != VideoAlarmStateCode)   // unchecked ?
                                {
                                    byteArr[targetOffset] &= 0b_1111_1110;
                                }

                                ++targetOffset;
                            }

                            // One write is counted for each device that has a valid table.
                            ++m_requestCount;

                            dev.WriteDeviceValue(OpCode.SnmpTrapsSet,
                                                 0,
                                                 byteArr,
                                                 GetValueOptions()); 

                        }
                    }
                }
            }


            EndSave();
        }


        // value readed callback
        private void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
        {
            if (State == ControlState.Freeze)
                return;

            ++ReceivedCount;

            foreach (var forwarders in args.Values)
                if (forwarders.Value.RcpPlusValueStatus.ReceiveError > 0)
                    m_readError = true;

            // Receive errors of earlier callbacks are collected in m_readError; the replies of the
            // callback that completes the count are checked again here, once per device.
            if (ReceivedCount == RequestCount)
            {
                var hasReceiveError = m_readError;

                foreach (IDevice dev in m_devices)
                {
                    if (!hasReceiveError)
                    {
                        foreach (var forwarders in args.Values)
                        {
                            if (forwarders.Value.RcpPlusValueStatus.ReceiveError > 0)
                            {
                                ReadWriteError = true;
                                hasReceiveError = true;
                                break;
                            }
                        }
                    }
                    else
                        break;
                }

                if (hasReceiveError)
                {
                    ReadWriteError = true;
                    return;
                }

                InitGUI();
                SendEventValueReceived();
            }
        }

        /// <summary>
        /// Merges all devices' tables into a map from code to state; a device later in the list
        /// overwrites the state of a code seen earlier. Example: code A with state 1 and code B
        /// with state 0 give a value map listing A and B and a ValueString of "A".
        /// </summary>
        private void InitGUI()
        {
            Dictionary<ushort, UInt16ValueContainer> h = new Dictionary<ushort, UInt16ValueContainer>();

            foreach (IDevice dev in m_devices)
            {
                RcpPlusValue snmpTrapForwardValue = dev.GetDeviceValue(SnmpTrapsCode);

                if (snmpTrapForwardValue != null)
                {
                    byte[] byteArr = snmpTrapForwardValue.GetByteArray(0);

                    if (byteArr != null && byteArr.Length > 0)
                    {
                        int nrOfEntries = byteArr.Length / 4;
                        if (byteArr.Length == (nrOfEntries * 4))
                        {
                            int targetOffset = 0;
                            for (int i = 0; i < nrOfEntries; ++i)
                            {
                                // Entry layout: the code is in bytes 0 and 1 and the state in
                                // bytes 2 and 3, both read with ConvertArray.ToUInt16.
                                UInt16 forwarderCode = ConvertArray.ToUInt16(byteArr, targetOffset);
                                targetOffset += 2;
                                UInt16 enabledState = ConvertArray.ToUInt16(byteArr, targetOffset);
                                targetOffset += 2;

                                if ( m_videoAlarmStateEnabled || forwarderCode != VideoAlarmStateCode )
                                { 
                                    UInt16ValueContainer container;

                                    if (h.ContainsKey(forwarderCode))
                                    {
                                        container = h[forwarderCode];
                                        if (container != null)
                                        {
                                            container.Value = enabledState;
                                        }
                                    }
                                    else
                                    {
                                        container = new UInt16ValueContainer();
                                        container.Value = enabledState;

                                        h.Add(forwarderCode, container);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            var vm = new ValueMapCreator();
            /// Load table entries
            foreach (KeyValuePair<ushort, UInt16ValueContainer> kvp in h)
            {
                UInt16 code = kvp.Key;
                UInt16ValueContainer conn = kvp.Value;

                if (conn != null)
                {
                    vm.Add(GetRcpMessageCodeName(code), code.ToString());
                }
            }

            IDynControl control = GetSlave(CID_Traps);
            // The value map lists every code found under its display name; ValueString then checks
            // the codes whose merged state has bit 0 set.
            control.SetAttribute("valuemap", vm.Create(1));
            control.ValueString = String.Join(
                                              "|",
                                              h.Where(v => (v.Value.Value & 0b_0000_0001) != 0)
                                               .Select(v => v.Key));
        }

        /// <summary>
        /// Convert the code to a description 
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        private string GetRcpMessageCodeName(UInt16 code)
        {
           
            switch (code)
            {
                case 0x01C0:
                    return "input_pin_state";

                case 0x01C1:
                    return "relay_output_state";

                case VideoAlarmStateCode:
                    return "video_alarm_state";

                case 0xFFCC:
                    return "connect_to";

                case 0xFF0D:
                    return "disconnect_primitive";
            
                case 0x09A5:
                    return "bicom_command";

                case 0x09A2:
                    return "decoder_layout";

                case 0x002E:
                    return "hardware_version";

                case 0x0807:
                    return "viproc_alarm";

                case 0x09CA:
                    return "cluster_group_setting";

                case 0x0926:
                    return "contrast_alarm_state";

                case 0x0903:
                    return "hd_replay_stop";

                case 0x0908:
                    return "hd_recording_active";

                case 0x0905:
                    return "hd_replay_seek_time";

                case 0x09CF:
                    return "storage_report";

                case 0x09D1:
                    return "format_fs_status";


                case 0x09F5:
                    return "format_fs_spans_status";
                
                case 0x09F8:
                    return "span_use_status";

                case 0x0913:
                    return "hd_mgr_start";


                case 0x01C3:
                    return "motion_alarm_state";

                case 0x09DD:
                    return "power_supply";

                case 0x0A96:
                    return "vca_task_running_state";

                case 0x0AE6:
                    return "poe_granted_power";

                case 0x0A8B:
                    return "virtual_alarm_state";

                case 0x0A37:
                    return "storage_list";

                case 0x09C5:
                    return "temp_sens";

                case 0x0A24:
                    return "eth_link_status";

                default:
                    return $"0x{code:X4}";

            }
        }
    }
}
