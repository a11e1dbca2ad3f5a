/*
 * Reads cloud watch settings from every target device with one forwarded read each, shows them in
 * slave controls and writes edits back as whole settings blocks. LoadValues starts a
 * ValueForwarderLoadTask per device, and ValueForwarderDoneRead counts the replies. Once every
 * device has answered without a receive error, ProcessReceivedValuesFromValueForwarder builds a
 * ConfCloudWatchSettings per device from raw bytes. InitGUI then fills controls for the tags each
 * settings object reports. Edits are mapped from control names to tags through two dictionaries,
 * and SaveValues applies each edit to every device's settings before writing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using static Britetec.VidosLite.ConfigManager.RcppTools.ConfCloudWatchSettings;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class CmCloudWatch : DynControlManager<Object>
    {
        #region Variables

        static ClassInfo m_classInfo;
        /// <summary>
        /// Reads per target counted by BeginLoad: the one forwarded read, filtered by group ID.
        /// </summary>
        const int ReadRCPValueFilteredByGroupId = 1;
        private List<IDevice> m_devices;
        private DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();
        /// <summary>
        /// Maps each settings tag to its control ID; m_tagByCtrlId is the inverse, built in the
        /// constructor.
        /// </summary>
        private Dictionary<TagID, string> m_ctrlIdByTag = new Dictionary<TagID, string>();
        private Dictionary<string, TagID> m_tagByCtrlId = new Dictionary<string, TagID>();
        /// <summary>
        /// Set when any device's reply has a receive error; LoadValues clears it.
        /// </summary>
        private bool m_readError;

        #endregion

        #region constructor
        public CmCloudWatch()
        {
            m_control = new object();
            m_ctrlIdByTag.Add(TagID.Enable, CIDs.Enable);
            m_ctrlIdByTag.Add(TagID.Access_Key, CIDs.AccessKey);
            m_ctrlIdByTag.Add(TagID.Access_Key_Secret, CIDs.AccessKeySecret);
            m_ctrlIdByTag.Add(TagID.Region, CIDs.Region);
            m_ctrlIdByTag.Add(TagID.Streamname, CIDs.Streamname);
            m_ctrlIdByTag.Add(TagID.Group, CIDs.Group);

            // Dictionary.Add throws on a repeated key, so every control ID in the map must be
            // unique for the inverse map to build.
            foreach (var kvp in m_ctrlIdByTag)
                m_tagByCtrlId.Add(kvp.Value, kvp.Key);
        }
        #endregion

        #region CIDs
        public class CIDs
        {
            public CIDs()
            {
            }

            public const String Enable = "Enable";
            public const String AccessKey = "AccessKey";
            public const String AccessKeySecret = "AccessKeySecret";
            public const String Region = "Region";
            public const String Streamname = "Streamname";
            public const String Group = "Group";
        }
        #endregion
        #region IDynControl Members

        protected override void OnValueChanged(IDynControl iDynControl)
        {
            base.OnValueChanged(iDynControl);
            CmTarget target = ControlManagerTools.Parse(iDynControl);

            // Controls whose name maps to no tag are ignored; the tag's number is stored as the
            // control index, which SaveValues casts back to pick the setting.
            if (m_tagByCtrlId.TryGetValue(target.Name, out TagID tagId))
            {
                SetValueChanged();
                m_deviceValueCollection.ChangedControls.Add((ushort)tagId, target.Name, iDynControl.ValueString);
            }
        }
    
        public override ClassInfo ClassInfo
        {
            get { return CmCloudWatch.GetClassInfo(); }
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new CmCloudWatch();
        }

        public static IDynControl CreateDynControlParams()
        {
            return new CmCloudWatch();
        }

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("CmCloudWatch");
                m_classInfo.SetProperties(DCProperties.CoverGroupOnError);
                m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
                m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
            }
            return m_classInfo;
        }

        public override void LoadValues()
        {
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null)
                return;

            Reset();
            // Cleared after Reset so that errors from an earlier load don't block this one.
            m_readError = false;

            m_devices = this.Info.IDynParentControl.IResourceView.Targets.Devices.ToList();

            BeginLoad(ReadRCPValueFilteredByGroupId);

            var valueForwarder = new List<ForwarderValue>()
            {
                new ForwarderValue(OpCode.RCP_SYSTEM_NM_ID_CLOUD_WATCH, 0, (uint)(EnumFilterFlags.RCPFF_GROUP_ID), 5000, 0)
            };

            foreach (IDevice device in m_devices)
            {
                // The task is not kept; its callback, ValueForwarderDoneRead, reports back for
                // each device.
                new ValueForwarderLoadTask(this, device, valueForwarder, ValueForwarderDoneRead);
            }

            this.EndLoad();
        }

        public override void SaveValues()
        {
            BeginSave();

            var cVs = m_deviceValueCollection.ChangedControls.Values;
            if (cVs.Count == 0) // if none, then do not write via VF
            {
                // Returns without calling EndSave; the saved event is raised directly.
                SendEventValueSaved();
                return;
            }

            foreach (var vc in m_deviceValueCollection)
            {
                foreach (var item in cVs)
                    try
                    {
                        // Any exception from SetValue is swallowed, so a rejected value is skipped
                        // and the others are still written.
                        vc.Value.ConfCloudWatchSettings.SetValue((ushort)item.ControlIndex, item.Value);
                    }
                    catch(Exception)
                    { }
                // Only devices with a value collection, that is, those whose settings were read,
                // are written; each gets its whole ConfigData in one request.
                m_requestCount++;
                vc.Key.WriteDeviceValue(OpCode.RCP_SYSTEM_NM_ID_CLOUD_WATCH_WRITE, 0, vc.Value.ConfCloudWatchSettings.ConfigData, GetValueOptions(null));
            }

            EndSave();
        }

        #endregion

        #region Reset

        public override void Reset()
        {
            base.Reset();
            m_deviceValueCollection.Clear();
        }

        #endregion
        #region Worker

        public class DeviceValueCollection : DeviceValueCollectionBase<ValueCollection>
        { }

        public class ValueCollection : ValueCollectionBase
        {
            public ConfCloudWatchSettings ConfCloudWatchSettings;
        }

        static String tr(String text) { return Translator.Translate(nameof(CmCloudWatch), text); }

        #region Callback

        private void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
        {
            // A frozen control drops the reply without counting it in ReceivedCount.
            if (State == ControlState.Freeze) 
                return;
            
            AddErrorMessages(args);
            foreach (KeyValuePair<UInt16, ForwarderValue> kvp in args.Values)
                if (kvp.Value.RcpPlusValueStatus.ReceiveError > 0)
                    m_readError = true;
            ReceivedCount++;

            // Processing waits until every device has answered. Receive errors of earlier
            // callbacks are in m_readError; the args of this last callback are checked again.
            if (ReceivedCount == m_devices.Count)
            {
                bool errW = m_readError;
                foreach (IDevice d in m_devices)
                {
                    if (!errW)
                        foreach (KeyValuePair<UInt16, ForwarderValue> kvp in args.Values)
                            if (kvp.Value.RcpPlusValueStatus.ReceiveError > 0)
                            {
                                ReadWriteError = true;
                                errW = true;
                            }
                }

                // On error nothing is shown; the parent group gets the error message instead.
                if (errW)
                {
                    ReadWriteError = true;
                    SetErrorMessageInGroup(this.ParentControl);
                    return;
                }

                this.ProcessReceivedValuesFromValueForwarder();
            }
        }

        #endregion

        private void ProcessReceivedValuesFromValueForwarder()
        {
            foreach (IDevice device in m_devices)
            {
                RcpPlusValue scWvRaw = device.GetDeviceValue((ushort)0x0cd6);
                // Devices without this value get no value collection, so they are neither shown
                // nor written.
                if (scWvRaw != null)
                {
                    ValueCollection values = m_deviceValueCollection.CreateAddValueCollection(device);
                    // The settings are built from the byte array at index 0 of the raw value.
                    values.ConfCloudWatchSettings = new ConfCloudWatchSettings(scWvRaw.GetByteArray(0));
                }
            }

            this.InitGUI();
        }

        private void InitGUI()
        {
            foreach (ValueCollection vc in m_deviceValueCollection.Values)
            {
                var avTags = vc.ConfCloudWatchSettings.GetAvailableTags();
                foreach (var avTag in avTags)
                {
                    // The indexer throws if a settings object reports a tag missing from
                    // m_ctrlIdByTag; with several devices, each control receives one value per
                    // device.
                    GetSlave(m_ctrlIdByTag[avTag]).AddValue("", vc.ConfCloudWatchSettings[avTag].GetValue(), null);
                }
            }
            // Raised once, after the values of all devices have been added.
            SendEventValueReceived();
        }

        #endregion
    }
}
