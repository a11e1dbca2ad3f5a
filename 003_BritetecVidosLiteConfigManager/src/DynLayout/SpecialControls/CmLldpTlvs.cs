/*
 * Shows and edits a 32-bit LLDP TLV bit mask for one or more target devices through child slave
 * controls named TLV_00 to TLV_1F. LoadValues starts one forwarder read per device for an active
 * mask and a configured mask. The shared callback counts the replies. When every device has
 * answered without receive errors, InitGUI ANDs each mask across all devices to set each slave's
 * visibility and checked state. SaveValues reads the slaves back and writes each device's
 * configured mask bit by bit, using the device list that LoadValues stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class CmLldpTlvs : DynControlManager<object>
    {
        /// <summary>
        /// Static and shared by all instances; GetClassInfo builds it on the first request and
        /// returns the same object after that.
        /// </summary>
        private static ClassInfo m_classInfo;
        /// <summary>
        /// Captured at each load; SaveValues and GetIntIntersected loop over it, and the callback
        /// compares ReceivedCount with its count.
        /// </summary>
        private List<IDevice> m_devices;
        /// <summary>
        /// Stays set once any callback of the current load reports a receive error; LoadValues
        /// clears it again.
        /// </summary>
        private bool m_readErrors;
        /// <summary>
        /// After the base handling, a change in any TLV slave also marks this manager as changed.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            base.OnValueChanged(iDynControl);
            SetValueChanged();
        }
        #region Properties
        public override ClassInfo ClassInfo => GetClassInfo();
        #endregion

        // This method is called by DynFactory to create an IDynControl
        // The name of this method must be defined in the appropriate
        // ClassInfo. In addition, the method must be flagged as public static
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new CmLldpTlvs();
        }

        public static IDynControl CreateDynControlParams()
        {
            return new CmLldpTlvs();
        }

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("CmLldpTlvs");
                m_classInfo.SetProperties(DCProperties.CoverGroupOnError);
                m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
                // The same factory serves both the desktop and the web control.
                m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
            }
            return m_classInfo;
        }

        public override void LoadValues()
        {
            // With no target devices, nothing is reset or read, so the slaves keep whatever state
            // they already had.
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null)
                return;

            Reset();
            // Clears any error from an earlier load, so that load's failure cannot block the GUI
            // this time.
            m_readErrors = false;

            m_devices = Info.IDynParentControl.IResourceView.Targets.Devices.ToList();
            BeginLoad(1);

            // InitGUI later looks up both values again by their command strings from the cached
            // device values.
            List<ForwarderValue> values = new List<ForwarderValue>
            {
                new ForwarderValue((OpCode)0x0D470830, 0, 1),   // LLDP TLV Enabled Mask (active) 
                new ForwarderValue((OpCode)0x0CA20830, 0, 1),   // LLDP TLV Enabled Mask (config) 
            };

            foreach(var device in m_devices)
            {
                // The task object is not kept; its result arrives through ValueForwarderDoneRead,
                // once per device.
                new ValueForwarderLoadTask(this, device, values, ValueForwarderDoneRead);
            }
            EndLoad();
        }

        public override void SaveValues()
        {
            BeginSave();
            Dictionary<int, bool> newValues = new Dictionary<int, bool>();
            // Only bits that have a matching slave are collected, so bits without a slave keep
            // each device's own current value.
            for(int bitnumber = 0; bitnumber < 32; bitnumber++)
            {
                string slaveName = $"TLV_{bitnumber:X02}";
                if(SlaveExists(slaveName))
                {
                    IDynControl control = GetSlave(slaveName);
                    newValues.Add(bitnumber, GuardedConvert.ToBoolean(control.ValueString));
                }
            }
            foreach(Device device in m_devices)
            {
                // Starts from the configured mask cached on this device; a device with no cached
                // value is skipped and is not counted as a pending request.
                var val = device.GetDeviceValue((OpCode)0x0CA20830);
                if (val != null)
                {
                    uint current = val.GetUInt32();
                    foreach(var p in newValues)
                    {
                        // Example: with current 0x5, key 1 true gives 0x7, and key 0 false then
                        // gives 0x6.
                        if (p.Value)
                            current |= 1u << p.Key;             // set bit
                        else
                            current &= ~(1u << p.Key);          // unset bit
                    }    
                    m_requestCount++;
                    device.WriteDeviceValue((OpCode)0x0CA20831, 0, current, GetValueOptions());
                }
            }
            EndSave();
        }
        // callback when the value forwarder is done
        private void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
        {
            // A reply that arrives while the control is frozen is dropped and does not raise
            // ReceivedCount, so the GUI is not built for that load.
            if (State == ControlState.Freeze)
                return;

            AddErrorMessages(args);
            foreach (KeyValuePair<ushort, ForwarderValue> pair in args.Values)
            {
                if (pair.Value.RcpPlusValueStatus.ReceiveError > 0)
                {
                    ReadWriteError = true;
                    m_readErrors = true;
                }
            }

            ReceivedCount++;
            // The GUI work runs only on the reply that completes the set; with three devices, that
            // is the third callback.
            if (ReceivedCount == m_devices.Count)
            {
                bool hasErrors = m_readErrors;
                foreach (var m_device in m_devices)
                {
                    if(!hasErrors)
                    {
                        // Receive errors of every callback are collected in m_readErrors;
                        // the args of this last callback are checked again here.
                        foreach (KeyValuePair<ushort, ForwarderValue> pair in args.Values)
                        {
                            if (pair.Value.RcpPlusValueStatus.ReceiveError > 0)
                            {
                                ReadWriteError = true;
                                hasErrors = true;
                            }
                        }
                    }
                }

                // On any error the slaves are left untouched and the group shows an error instead.
                if (hasErrors)
                {
                    SetErrorMessageInGroup(ParentControl);
                }
                else
                {
                    InitGUI();
                }
            }
        }

        public CmLldpTlvs()
        {
            m_control = new object(); // to avoid NullPointerExceptions get a dummy
        }

        private void InitGUI()
        {
            // A bit survives only if it is active on every device. For example, 0x06 makes only
            // TLV_01 and TLV_02 visible.
            uint activeTlvs = GetIntIntersected("rcpp:0D470830n0");
            List<int> availableTlvs = new List<int>();
            for (int i = 0; i < 32; i++)
            {
                int bitmask = 1 << i;
                if ((activeTlvs & bitmask) != 0)
                    availableTlvs.Add(i);
            }

            uint configuredTlvs = GetIntIntersected("rcpp:0CA20830n0");
            for (int i = 0; i < 32; i++)
            {
                string slaveName = $"TLV_{i:X02}";
                if (SlaveExists(slaveName))
                {
                    IDynControl control = GetSlave(slaveName);
                    bool visible = availableTlvs.Contains(i);
                    control.Visible = visible;
                    // A slave is checked only if the bit is configured on all devices. For
                    // example, masks 0x3 and 0x1 intersect to 0x1, so TLV_01 shows False.
                    control.ValueString = ((configuredTlvs & (1 << i)) == 0) ? "False" : "True";
                }
            }
            SendEventValueReceived();
        }

        private uint GetIntIntersected(string cmd)
        {
            // Starting from all ones lets the first device's value pass through unchanged. If no
            // device has a cached value, every bit stays set.
            uint intersectedValue = 0xffffffff;
            OpCode code = RcpPlusValue.GetOpCode(cmd);

            RcppDataType dataType = RcpPlusValue.GetRcppDataType(code);
            ushort descr = RcpPlusValue.GetRcppNumDescr(cmd);
            foreach (Device device in m_devices)
            {
                var val = device.GetDeviceValue(code);
                if (val != null)
                {
                    uint intval = 0;
                    // A TInt value keeps its bit pattern when cast. A TWord value is
                    // zero-extended, so it clears the upper 16 bits of the result. Other types
                    // skip the device without narrowing the result.
                    switch (dataType)
                    {
                        case RcppDataType.TInt:
                            intval = (uint)val.GetInt(descr);
                            break;
                        case RcppDataType.TWord:
                            intval = (uint)val.GetUInt16(descr);
                            break;
                        case RcppDataType.TDWord:
                            intval = val.GetUInt32(descr);
                            break;
                        default:
                            continue;
                    }
                    // intersected value mit (bitweisem) und-operator verknüpfung
                    intersectedValue = intersectedValue & intval;
                }
            }
            return intersectedValue;

        }
    }
}
