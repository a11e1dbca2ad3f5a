/*
 * Edits the layout of a group of up to four decoders. Index 0 is the master and indexes 1 to 3 are
 * slaves, and each has an IP, a screen count and, per video output, a monitor start key and a
 * monitor count. LoadValues queues two device reads for the base class, and InitGUI pads the group
 * to four items and copies each item into slave controls keyed by item index and field name.
 * OnValueChanged writes edits back into m_valueCollection.DecoderGroup and re-syncs dependent
 * controls, but only after InitGUI has set m_guiInitialized. IsValidData rejects overlapping
 * monitor ranges and non-decoder devices, and SaveValues writes the whole group back as one byte
 * array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;


namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class CmIpMatrixDecoder : CmIpMatrixBase
    {
        #region Private members

        /// <summary>
        /// Shared by all instances and created once, on the first GetClassInfo call.
        /// </summary>
        protected static ClassInfo m_classInfo;
        /// <summary>
        /// Set when an IP is edited and consumed by the next InitGUI run, which rebuilds the
        /// sub-devices once and clears it.
        /// </summary>
        private bool m_reloadSubDevices;

        #endregion

        #region CmIpMatrixBase overrides

        /// <summary>
        /// Dispatches on the field name of the changed control. "ShowTextOverlays" and "SetMaster"
        /// return early, skipping the base handler and SetValueChanged, while every other case
        /// updates the model and then marks the page as changed.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            // InitGUI assigns many control values before it sets this flag, so changes arriving
            // during setup are ignored instead of rewriting the model.
            if (!m_guiInitialized)
                return;

            // Yields the item index and field name that ComposeTarget encoded in the control key.
            var target = ControlManagerTools.Parse(iDynControl);

            ConfDecoderGroupItem dgi;
            switch (target.Name)
            {
                case "IP":
                    // The index must be 0 to 3, which is valid once InitGUI has padded the group
                    // to four items.
                    dgi = m_valueCollection.DecoderGroup.Items[target.Index];
                    dgi.IP = iDynControl.ValueString;
                    m_reloadSubDevices = true;

                    dgi.Screens = dgi.MaxScreens = MaxScreens(iDynControl.ValueString, 4); // default value in case the device could not be identified   
                    // The screens value map is rebuilt before the Screens control gets the new
                    // count, so the count is one of its choices.
                    UpdateScrensVM(dgi, target.Index);
                    GetSlave(ControlManagerTools.ComposeTarget(target.Index, "Screens")).ValueString = dgi.MaxScreens.ToString();

                    // Only outputs up to the screen count are refreshed here; OnScreensChanged
                    // hides the rest.
                    for (int i = 1; i <= dgi.Screens; i++)
                    {
                        GetSlave(ControlManagerTools.ComposeTarget(target.Index, string.Format("MonitorStartkey{0}", i))).ValueString = dgi.GetMonitorStartKey(i).ToString();
                        GetSlave(ControlManagerTools.ComposeTarget(target.Index, string.Format("MonitorMaxNumber{0}", i))).ValueString = dgi.GetMonitorMaxNumber(i).ToString();
                    }

                    // resetValues is false here, so the stored start keys and monitor counts are
                    // kept.
                    OnScreensChanged(target.Index, dgi.Screens, dgi.MaxScreens);

                    break;

                case "Screens":
                    m_valueCollection.DecoderGroup.Items[target.Index].Screens = GuardedConvert.ToByte(iDynControl.ValueString);

                    // With resetValues true, OnScreensChanged rewrites every output. For example,
                    // 2 screens with MaxScreens 4 gives output 1 start 0 and 4 monitors, output 2
                    // start 10 and 4 monitors, and zeroed, hidden outputs 3 and 4. Those writes
                    // re-enter this method through the MonitorStartkey branch.
                    OnScreensChanged(target.Index, GuardedConvert.ToInt32(iDynControl.ValueString), m_valueCollection.DecoderGroup.Items[target.Index].MaxScreens, true); //overrides the current values

                    break;
                case "ShowTextOverlays":
                    //cmd #3793290289, type short 0=Off 1=Always 2=Never 3=Windows
                    m_device.WriteDeviceValue((OpCode)3793290289, 0, 3, GetValueOptions());
                    // Returns before the base handler and SetValueChanged, so this write does not
                    // mark the page as changed.
                    return;

                case "SetMaster":
                    SetMaster();

                    return;
                default:
                    {
                        // The output number is the last character of the name, e.g.
                        // "MonitorStartkey3" refers to output 3, so only single-digit outputs can
                        // be addressed.
                        if (target.Name.StartsWith("MonitorStartkey")) // implies that all display fields are visible in gui
                        {
                            int value = GuardedConvert.ToInt32(iDynControl.ValueString); // ensuring a minimum value of 1
                            // Values of 0 or below, including the 0 that OnScreensChanged writes
                            // for disabled outputs, are stored in the model as 1.
                            if (value < 1)
                                value = 1;

                            m_valueCollection.DecoderGroup.Items[target.Index].SetMonitorStartKey(GuardedConvert.ToInt32(target.Name.Substring(target.Name.Length - 1)), GuardedConvert.ToUInt16(value));
                        }
                        else if (target.Name.StartsWith("MonitorMaxNumber"))
                        {
                            // number of monitors controlled in monitor domain 1-4
                            m_valueCollection.DecoderGroup.Items[target.Index].SetMonitorMaxNumber(GuardedConvert.ToInt32(target.Name.Substring(target.Name.Length - 1)), GuardedConvert.ToUInt16(iDynControl.ValueString, 10));
                        }
                        break;
                    }
            }
            base.OnValueChanged(iDynControl);
            SetValueChanged();
        }

        #endregion

        #region ICmDynControl overrides

        public override ClassInfo ClassInfo => GetClassInfo();

        /// <summary>
        /// The attributes argument is not used; each call returns a fresh instance.
        /// </summary>
        public static IDynControl CreateDynControl(Attributes a)
        {
            IDynControl iDynControl = new CmIpMatrixDecoder();

            return iDynControl;
        }

        public static IDynControl CreateDynControlParams()
        {
            IDynControl iDynControl = new CmIpMatrixDecoder();

            return iDynControl;
        }

        /// <summary>
        /// Both the desktop and the web factory point at CreateDynControl.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("cmipmatrixdecoder");
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;
        }

        public override void LoadValues()
        {
            var requestList = new List<KeyValuePair<OpCode, ushort>>();

            // get enabled monitors and the monitor alignment information
            requestList.Add(new KeyValuePair<OpCode, ushort>((OpCode)3793554480, 0)); //display configuration and monitor alignment information
                                                                                      // get master/ slave definition
            requestList.Add(new KeyValuePair<OpCode, ushort>((OpCode)3495038000, 0)); // get MasterSectionRuntimeRoot.MasterType (0=master, 1=slave)

            // Each pair is an opcode with index 0, handed to the base class overload that performs
            // the reads.
            LoadValues(requestList);
        }

        private byte MaxScreens(string ip, byte defaultValue)
        {
            if (string.IsNullOrEmpty(ip))
                return 0;

            if ("0.0.0.0".Equals(ip))
                return 0;

            var device = DeviceManager.GetDeviceByIpAddress(ip);
            if (device != null)
                return (byte)DynLayoutTools.MaxDecoderVideoOutputCount(device.TypeInfo.DeviceType); // maximum number of outputs of the selected device

            return defaultValue;
        }

        public override void SaveValues()
        {
            // With no group loaded, nothing is written.
            if (m_valueCollection.DecoderGroup == null)
                return;

            var requestList = new List<RWValueContainer>();

            // if the monitor start key of the master is below 1, set it to 1
            var masterKey1 = GuardedConvert.ToUInt16(GetSlave("0.MonitorStartkey1").ValueString, 10);
            if (masterKey1 < 1)
                m_valueCollection.DecoderGroup.Items[0].SetMonitorStartKey(1, 1);


            // write display settings
            requestList.Add(new RWValueContainer((OpCode)3793554481, 0, m_valueCollection.DecoderGroup.GetByteArray()));

            SaveValues(requestList);
        }

        public override bool IsValidData()
        {
            // The overlap check runs first, so its message takes precedence over device-type
            // errors.
            if (!MonitorIndicesCheck())
            {
                AddErrorMessage(tr("Display overlapping."));
                return false;
            }

            // decoder devices only
            int i = 0;
            foreach (ConfDecoderGroupItem dgi in m_valueCollection.DecoderGroup.Items)
            {
                // The IP comes from the control rather than the model item; an IP that
                // DeviceManager does not know passes unchecked.
                var device = DeviceManager.GetDeviceByIpAddress(GetSlave(ControlManagerTools.ComposeTarget(i, "IP")).ValueString);

                if (device != null)
                {
                    switch (device.Type)
                    {
                        case DeviceType.DigitalVideoDecoder:
                        case DeviceType.IntelligentVideoDecoder:
                        case DeviceType.IntelligentDigitalVideoDecoder:
                        case DeviceType.IntelligentDigitalDualVideoDecoder:
                            break;

                        default:
                            // The first device that is not a decoder stops validation, and its URL
                            // ID is named in the message.
                            AddErrorMessage(string.Format(tr("Invalid device type under ip address {0}"), device.URL.ID));
                            return false;
                    }
                }
                i++;
            }

            return true;
        }

        public CmIpMatrixDecoder()
        {
            SupportAutoSave = false; // do not support auto save
        }

        protected override void InitGUI()
        {
            // Without a device, m_guiInitialized stays false, so later control edits keep being
            // ignored.
            if (m_device == null)
                return;

            // If the group already holds four or more items, this is zero or negative and nothing
            // is added.
            int missingItems = 4 - m_valueCollection.DecoderGroup.Items.Count; // up to four decoders are supported

            for (int i = 0; i < missingItems; i++)
                m_valueCollection.DecoderGroup.Items.Add(new ConfDecoderGroupItem(MaxVideoOutputCount));


            SetValmapControls("0=Master|1=Slave 1|2=Slave 2|3=Slave 3");

            // hasMasterComm becomes true only when the master slot's IP equals this device's IPv4
            // address.
            bool hasMasterComm = false;
            bool isMaster = false;
            int index = 0;

            foreach (ConfDecoderGroupItem dgi in m_valueCollection.DecoderGroup.Items)
            {
                if (index == 0)
                    GetSlave(ControlManagerTools.ComposeTarget(index, "Info")).ValueString = tr("Master");

                IDynControl iDynIp = GetSlave(ControlManagerTools.ComposeTarget(index, "IP"));
                iDynIp.ValueString = dgi.IP;
                if (index > 0)
                    iDynIp.SetAttribute("popuplistfilter", m_device.URL.ID); // select from slaves only

                // The stored MaxScreens is the fallback here, unlike the fixed 4 used when an IP
                // is edited.
                dgi.MaxScreens = MaxScreens(iDynIp.ValueString, dgi.MaxScreens);// default value in case the device could not be identified
                IDynControl iDyn = GetSlave(ControlManagerTools.ComposeTarget(index, "Screens"));
                iDyn.ValueString = dgi.Screens.ToString();

                UpdateScrensVM(dgi, index);

                // Unlike the IP branch, all outputs up to MaxVideoOutputCount are filled,
                // including hidden ones.
                for (int i = 1; i <= MaxVideoOutputCount; i++)
                {
                    GetSlave(ControlManagerTools.ComposeTarget(index, string.Format("MonitorStartkey{0}", i))).ValueString = dgi.GetMonitorStartKey(i).ToString();
                    GetSlave(ControlManagerTools.ComposeTarget(index, string.Format("MonitorMaxNumber{0}", i))).ValueString = dgi.GetMonitorMaxNumber(i).ToString();
                }

                OnScreensChanged(index, dgi.Screens, dgi.MaxScreens);

                if (index == 0)
                {
                    if (m_valueCollection.DeviceIpAddress != null)
                        hasMasterComm = dgi.IP == m_valueCollection.DeviceIpAddress.Ipv4Address; // current device is master
                    isMaster = string.IsNullOrEmpty(dgi.IP) || dgi.IP == "0.0.0.0";
                }

                index++;
            }

            // On any device other than the configured master, every registered control becomes
            // read-only, including those enabled later by OnScreensChanged.
            if (!hasMasterComm) // only master can edit 
            {
                foreach (var item in m_registeredControlsByKey)
                    item.Value.AlwaysDisabled = true;
            }


            // show tr("Set master") button only when no master is configured
            GetSlave("SetMaster").Visible = isMaster;
            // Visibility and enabling are tied together, so the button is either usable or not
            // shown at all.
            GetSlave("SetMaster").AlwaysDisabled = !isMaster;

            // show text overlay button only in local device and not remote devices
            GetSlave("ShowTextOverlays").Visible = hasMasterComm; // else button is dirty because it writes the text overlays to the local device not to the remote device

            // only in this case we want to reload the subdevice layout
            if (m_reloadSubDevices)
            {
                // The flag is cleared before CreateDevices, so the rebuild runs only once per IP
                // edit.
                m_reloadSubDevices = false;
                ((RcppDevice)m_device).CreateDevices();
            }

            m_guiInitialized = true;
        }

        /// <summary>
        /// Builds the Screens choices from MaxScreens, e.g. 3 gives "1=1|2=2|3=3". A MaxScreens of
        /// 0 gives an empty map and hides the control.
        /// </summary>
        private void UpdateScrensVM(ConfDecoderGroupItem dgi, int index)
        {
            IDynControl iDyn = GetSlave(ControlManagerTools.ComposeTarget(index, "Screens"));

            StringBuilder sb = new StringBuilder();
            for (int i = 1; i <= dgi.MaxScreens; i++)
            {
                if (sb.Length > 0)
                    sb.Append("|");

                sb.AppendFormat("{0}={0}", i);
            }

            iDyn.SetAttribute("valuemap", sb.ToString());
            iDyn.Visible = dgi.MaxScreens > 0;
        }
        #endregion

        #region Events

        /// <summary>
        /// Sets a decoder as new master that was not the master before.
        /// </summary>
        private void SetMaster()
        {
            // The base handler is called directly, so this class's IP branch does not run and
            // m_reloadSubDevices is left unchanged.
            base.OnValueChanged(GetSlave(ControlManagerTools.ComposeTarget(0, "IP")));

            GetSlave(ControlManagerTools.ComposeTarget(0, "IP")).ValueString = m_device.URL.ID; // set the current device as master
            m_valueCollection.DecoderGroup.Items[0].IP = m_device.URL.ID;
            // The device URL ID serves as the master IP and is passed through MaxScreens with a
            // fallback of 4.
            m_valueCollection.DecoderGroup.Items[0].Screens = m_valueCollection.DecoderGroup.Items[0].MaxScreens = MaxScreens(m_valueCollection.DecoderGroup.Items[0].IP, 4);
            UpdateScrensVM(m_valueCollection.DecoderGroup.Items[0], 0);
            GetSlave(ControlManagerTools.ComposeTarget(0, "Screens")).ValueString = m_valueCollection.DecoderGroup.Items[0].Screens.ToString();
            OnScreensChanged(0, m_valueCollection.DecoderGroup.Items[0].Screens, m_valueCollection.DecoderGroup.Items[0].MaxScreens);

            // Start keys of outputs 2, 3 and 4 become 10, 20 and 30, while output 1 keeps its key.
            // This matches the (i - 1) * 10 pattern in OnScreensChanged.
            ushort monitorStartKey = 10; // ensure that the all outputs are in a consecutive order
            for (int i = 2; i <= m_valueCollection.DecoderGroup.Items[0].Screens; i++) // start at 2 because first start key has to be 1
            {
                base.OnValueChanged(GetSlave(ControlManagerTools.ComposeTarget(0, string.Format("MonitorStartkey{0}", i))));

                GetSlave(ControlManagerTools.ComposeTarget(0, string.Format("MonitorStartkey{0}", i))).ValueString = monitorStartKey.ToString();
                m_valueCollection.DecoderGroup.Items[0].SetMonitorStartKey(i, monitorStartKey);
                monitorStartKey += 10;
            }

            SetValueChanged();
            // The parent saves at once instead of waiting for a user save, and the resource view
            // is then flagged for a reload.
            ParentControl.Info.IDynParentControl.SaveValues(null);
            m_reloadResourceView = true;
        }

        /// <summary>
        /// Builds an inclusive monitor range [start, start + count - 1] for each active output of
        /// every non-empty slot, sorts the ranges by start, and fails if any range starts at or
        /// before the end of the one before it. For example, 1..4 followed by a start of 4
        /// overlaps, while a start of 5 passes.
        /// </summary>
        private bool MonitorIndicesCheck()
        {
            List<Tuple<int, int>> monitors = new List<Tuple<int, int>>();
            foreach (ConfDecoderGroupItem dgi in m_valueCollection.DecoderGroup.Items)
            {
                if (string.IsNullOrEmpty(dgi.IP) || dgi.IP == "0.0.0.0")
                    continue;

                for (int i = 1; i <= dgi.Screens; i++)
                {
                    var startIndex = dgi.GetMonitorStartKey(i);
                    monitors.Add(new Tuple<int, int>(startIndex, dgi.GetMonitorMaxNumber(i) + startIndex - 1));
                }
            }

            if (monitors.Count <= 1)
                return true;

            var list = monitors.OrderBy(x => x.Item1).ToList();

            for (int i = 1; i < list.Count; ++i)
            {
                if (list[i].Item1 <= list[i - 1].Item2)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// An output is enabled when its number is no greater than both the screen count and the
        /// maximum screen count. When resetValues is set, its values are rewritten and pushed
        /// through OnValueChanged, which only has an effect after InitGUI has finished.
        /// </summary>
        private void OnScreensChanged(int index, int screensCount, int maxScreenCount, bool resetValues = false)
        {
            for (int i = 1; i <= MaxVideoOutputCount; i++)
            {
                var enabled = screensCount >= i && !(maxScreenCount < i);

                IDynControl iStart = GetSlave(ControlManagerTools.ComposeTarget(index, string.Format("MonitorStartkey{0}", i)));
                IDynControl iMax = GetSlave(ControlManagerTools.ComposeTarget(index, string.Format("MonitorMaxNumber{0}", i)));

                iStart.AlwaysDisabled = !enabled;
                iMax.AlwaysDisabled = !enabled;
                iStart.Visible = enabled;
                iMax.Visible = enabled;

                if (!enabled & resetValues)
                {
                    iStart.ValueString = 0.ToString();
                    OnValueChanged(iStart);

                    iMax.ValueString = 0.ToString();
                    OnValueChanged(iMax);
                }
                else if (resetValues)
                {
                    // Example: outputs 1 to 4 get start keys 0, 10, 20 and 30; the 0 is stored as
                    // 1 by the clamp in OnValueChanged.
                    iStart.ValueString = ((i - 1) * 10).ToString(); // ensure that the all outputs are in a consecutive order
                    OnValueChanged(iStart);

                    iMax.ValueString = 4.ToString(); // ensure that the all outputs have 4 monitor keys
                    OnValueChanged(iMax);
                }
            }
        }
    }



    #endregion

}
