/*
 * Shows and changes three device settings (SSD write protection, SSD encryption and USB) for all
 * devices selected in the resource view. LoadValues starts one read task per device;
 * ValueForwarderDoneRead counts the replies and, once all have arrived,
 * ProcessReceivedValuesFromValueForwarder copies the read values into m_deviceValueCollection, and
 * InitGUI pushes them to the child controls. A confirmed user change goes through OnValueChanged
 * and SaveValue to every device. CheckSaveStatus then starts DeviceBootStateCheck, whose finished
 * callback reloads the view once the devices are back. Freeze and Reset stop that check, so a
 * stale callback cannot update the controls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel.Design;

using Britetec;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Manager for the extended-configuration group; it keeps the device list from the last load,
    /// so SaveValue writes to the same devices that were read.
    /// </summary>
    public class CmMWExtConf : DynControlManager<object>
    {
        private static ClassInfo m_classInfo = null;

        /// <summary>
        /// Keys passed to GetDeviceValue after a read to pick up the cached value of each setting.
        /// </summary>
        private const ushort DEV_MW_EXT_CONF = 0xE226;
        private const ushort DEV_MW_EXT_CONF_WP = 0xE227;
        private const ushort DEV_MW_EXT_CONF_SSD_ENCRYPTION = 0xE228;
        private const ushort DEV_MW_EXT_CONF_USB = 0xE229;

        private static readonly OpCode OpDefault = (OpCode)0x00000030u;
        private static readonly OpCode OpReadExtConf = (OpCode)0xE2260830u;
        private static readonly OpCode OpReadExtConfWP = (OpCode)0xE2270830u;
        private static readonly OpCode OpReadExtConfSSDEncryption = (OpCode)0xE2280830u;
        private static readonly OpCode OpReadExtConfUSB = (OpCode)0xE2290830u;
        private static readonly OpCode OpWriteExtConfWP = (OpCode)0xE2270831u;
        private static readonly OpCode OpWriteExtConfSSDEncryption = (OpCode)0xE2280831u;
        private static readonly OpCode OpWriteExtConfUSB = (OpCode)0xE2290831u;

        /// <summary>
        /// Keys used with GetSlave to reach the child controls of this group.
        /// </summary>
        public class CIDs
        {
            public const string SSDWriteProtectionMode = "SSDWriteProtectionMode";
            public const string SSDEncryptionMode = "SSDEncryptionMode";
            public const string USBMode = "USBMode";
            public const string StatusLabel = "StatusLabel";
        }

        public class DeviceValueCollection : DeviceValueCollectionBase<ValueCollection>
        {}

        /// <summary>
        /// Raw per-device values; zero and non-zero are mapped to checkbox states in InitGUI.
        /// </summary>
        public class ValueCollection : ValueCollectionBase
        {
            public uint   SSDCapabilities { get; set; }
            public uint   SSDWriteProtectionMode { get; set; }
            public uint   SSDEncryptionMode { get; set; }
            public uint   USBMode { get; set; }
        }

        /// <summary>
        /// hold values from readings to set GUI
        /// </summary>
        DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();
        /// <summary>
        /// Set by Freeze; checked by the boot-check callback so a frozen view is not touched when
        /// the devices come back.
        /// </summary>
        bool                  m_freeze = false;

        List<IDevice>         m_devices = null;
        /// <summary>
        /// Status text shown once all writes have succeeded; OnValueChanged picks it per setting
        /// before the save starts.
        /// </summary>
        string                m_statusLabelTestOnSave = "";
        DeviceBootStateCheck  m_deviceBootStateCheck = null;

        #region automatic generated
        /// <summary>
        /// m_control is a plain object because the manager drives child controls only and has no
        /// control of its own.
        /// </summary>
        public CmMWExtConf()
        {
            m_control = new object();
            m_deviceBootStateCheck = new DeviceBootStateCheck(this);
            m_deviceBootStateCheck.finished = (successful) =>
                                                  {
                                                      if (m_freeze) {return;}
                                                      if (successful)
                                                      {
                                                          // Only a successful boot check updates the label and
                                                          // reloads; a failed one leaves the rebooting message
                                                          // in place.
                                                          GetSlave(CIDs.StatusLabel).ValueString = tr("Finished");
                                                          ParentControl.Info.IDynParentControl.IResourceView.Reload(); // update SSD Capabilities
                                                      }
                                                  };
        }

        protected override void OnValueChanged(IDynControl iDynControl)
        {
            string key = GetKey(iDynControl);
            // Both change flags are cleared at once, so the edit is not also picked up as a
            // pending change; the write happens only through SaveValue below.
            iDynControl.IsValueChanged = false;
            this.IsValueChanged = false;
            m_statusLabelTestOnSave = tr("Device(s) rebooting...");

            string message = "";
            OpCode opcode = OpDefault;
            // ValueString holds "True" or "False" as set in InitGUI, so it converts straight to
            // the value to write.
            bool val = GuardedConvert.ToBoolean(iDynControl.ValueString);

            string message_common = tr("Changing this setting requires device reboot.");
            switch (key)
            {
                case CIDs.SSDWriteProtectionMode:
                    message = tr("Do you want to change Extended (Security) configuration mode?") + "\n" + message_common;
                    opcode = OpWriteExtConfWP;
                    // The checkbox shows the opposite of the device value: ticking it gives
                    // "True", and false is written; after reload the device reports 0, which
                    // InitGUI shows as True again.
                    val = !val; // invert "Write Protection"

                    break;
                case CIDs.SSDEncryptionMode:
                    message = tr("Do you want to change storage encryption?\nDevice needs to reboot and applying of this setting will take several minutes.");
                    m_statusLabelTestOnSave = tr("Changin SSD encryption will take several minutes.\nPlease do not turn off the device.");
                    opcode = OpWriteExtConfSSDEncryption;
                    break;
                case CIDs.USBMode:
                    message = tr("Do you want to enable/disable USB?") + "\n" + message_common;
                    opcode = OpWriteExtConfUSB;
                    break;
            }

            // Every setting needs a reboot, so the user must confirm before anything is sent.
            DialogResult res = TopMostMessageBox.Show(message, tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, null);
            if (res == DialogResult.Yes)
            {
                // All three controls are locked while the devices reboot, so a second change
                // cannot be sent in the meantime.
                GetSlave(CIDs.SSDWriteProtectionMode).AlwaysDisabled = true;
                GetSlave(CIDs.SSDEncryptionMode).AlwaysDisabled = true;
                GetSlave(CIDs.USBMode).AlwaysDisabled = true;
                SaveValue(opcode, val);
                return;
            }
            // On "No" the reload reads the device values again, which puts the control back to its
            // old state.
            ParentControl.Info.IDynParentControl.IResourceView.Reload();
        }

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
	          return new CmMWExtConf();
        }

        public static IDynControl CreateDynControlParams()
		{
            return new CmMWExtConf();
        }
        /// <summary>
        /// Built on first use and kept in the static field; the desktop and web factories both
        /// point to the same CreateDynControl.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
	          if (m_classInfo == null)
	          {
		            m_classInfo = new ClassInfo();
                    m_classInfo.SetName("CmMWExtConf");
		            m_classInfo.createControl = CreateDynControl;
                    m_classInfo.createWebControl = CreateDynControl;
	          }
	          return m_classInfo;
        }

        public override void LoadValues()
		{
			// With no devices selected nothing is reset, so the controls keep their last values.
			if (Info.IDynParentControl.IResourceView.Targets.Devices == null) return;
			// Reset clears the old per-device values and stops any running boot check before the
			// new read.
			Reset();
            m_devices = Info.IDynParentControl.IResourceView.Targets.Devices.ToList();

            BeginLoad(1);
			// The same four reads, the capabilities and the three settings, are sent to each
			// device.
			List<ForwarderValue> regs = new List<ForwarderValue>
            {
                new ForwarderValue(OpReadExtConf, 0, 1, 5000, 0),
                new ForwarderValue(OpReadExtConfWP, 0, 1, 5000, 0),
                new ForwarderValue(OpReadExtConfSSDEncryption, 0, 1, 5000, 0),
                new ForwarderValue(OpReadExtConfUSB, 0, 1, 5000, 0),
            };

			foreach (var device in m_devices)
			{
                // Each task reports back through ValueForwarderDoneRead, once per device.
                new ValueForwarderLoadTask(this, device, regs, ValueForwarderDoneRead);
			}
			EndLoad();
        }
        private void SaveValue(OpCode opcode, bool val)
        {
            BeginSave();
            foreach (var device in m_devices)
            {
                // One request is counted per device, so CheckSaveStatus can tell when every write
                // has been saved.
                ++m_requestCount;
                device.WriteDeviceValue(opcode, 0, val, GetValueOptions());
            }
            EndSave();
        } 

        public override void Reset()
        {
              base.Reset();
              m_deviceValueCollection.Clear();
              m_deviceBootStateCheck.Stop();
        }

        /// <summary>
        /// Freezing stops the boot check, so its callback no longer fires while the view is frozen.
        /// </summary>
        public override void Freeze(bool on)
        {
            base.Freeze(on);
            m_freeze = on;
            if (m_freeze)
            {
                m_deviceBootStateCheck.Stop();
            }
        }

        void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
        {
            // Replies that arrive while frozen are dropped without being counted.
            if (State == ControlState.Freeze) {return;}

            AddErrorMessages(args);

            // The values are processed only after the reply count reaches the request count, i.e.
            // once every device has answered.
            ++ReceivedCount;
            if (ReceivedCount == RequestCount)
            {
                bool has_error = false;
                foreach (var dev in m_devices)
                {
                    if (!has_error)
                    {
                        foreach (var pair in args.Values)
                        {
                            // Any value with a receive error marks the whole read as failed; the
                            // group then shows an error instead of values.
                            if (pair.Value.RcpPlusValueStatus.ReceiveError>0)
                            {
                                ReadWriteError = true;
                                has_error = true;
                            }
                        }
                    }
                }
                if (has_error)
                {
                    SetErrorMessageInGroup(ParentControl);
                    return;
                }
                ProcessReceivedValuesFromValueForwarder();
            }
        }

        /// <summary>
        /// Runs as saves complete; only after every device has saved without error are the reboot
        /// message and the boot wait started.
        /// </summary>
        protected override void CheckSaveStatus()
        {
            if (ReadWriteError == false && SavedCount == RequestCount)
            {
                GetSlave(CIDs.StatusLabel).ValueString = m_statusLabelTestOnSave;
                m_deviceBootStateCheck.Start(m_devices);
            }
        }
        #endregion

        #region translation
        /// <summary>
        /// Looks up translations under this class's name.
        /// </summary>
        static string tr(string text)
		{
		    return Britetec.Translator.Translate("CmMWExtConf", text);
		}
		#endregion

        #region ValueForwarder Callback
        void ProcessReceivedValuesFromValueForwarder(bool knocker = false)
        {
            foreach (IDevice dev in m_devices)
            {
                // A value that the device did not return leaves its property at 0.
                ValueCollection values = m_deviceValueCollection.CreateAddValueCollection(dev);

                RcpPlusValue item = dev.GetDeviceValue(DEV_MW_EXT_CONF);
                // The capabilities value is stored but is not shown on any control; the view
                // reload after reboot reads it again.
                if (item!=null) values.SSDCapabilities = item.GetUInt32(0);

                item = dev.GetDeviceValue(DEV_MW_EXT_CONF_WP);
                if (item!=null) values.SSDWriteProtectionMode = item.GetUInt32(0);

                item = dev.GetDeviceValue(DEV_MW_EXT_CONF_SSD_ENCRYPTION);
                if (item!=null) values.SSDEncryptionMode = item.GetUInt32(0);

                item = dev.GetDeviceValue(DEV_MW_EXT_CONF_USB);
                if (item!=null) values.USBMode = item.GetUInt32(0);
            }

            InitGUI();
        }
        void InitGUI()
        {
            foreach (var val in m_deviceValueCollection.Values)
            {
                // Each device adds one value per control, so the controls hold one entry per
                // selected device. Write protection is inverted (0 means ticked); for encryption
                // and USB any non-zero value means ticked.
                GetSlave(CIDs.SSDWriteProtectionMode).AddValue("", (val.SSDWriteProtectionMode == 0u) ? true.ToString() : false.ToString(), null);
                GetSlave(CIDs.SSDEncryptionMode).AddValue("", (val.SSDEncryptionMode == 0u) ? false.ToString() : true.ToString(), null);
                GetSlave(CIDs.USBMode).AddValue("", (val.USBMode == 0u) ? false.ToString() : true.ToString(), null);
            }
            var ds = GetSlave(CIDs.SSDWriteProtectionMode);
            // True when the devices disagree on write protection, or when the control reads False,
            // i.e. a device reports a non-zero write-protection value.
            bool isEnabled = ds.MultipleValue  || ds.ValueString == false.ToString();
            
            // In that case encryption and USB are locked against editing, even though the variable
            // is named isEnabled.
            GetSlave(CIDs.SSDEncryptionMode).AlwaysDisabled = isEnabled;
            GetSlave(CIDs.USBMode).AlwaysDisabled = isEnabled;

            // Signals that the read is complete, once all controls have been filled.
            SendEventValueReceived();
        }
        #endregion
    }
}
