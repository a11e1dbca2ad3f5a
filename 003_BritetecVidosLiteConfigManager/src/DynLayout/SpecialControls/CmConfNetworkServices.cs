/*
 * Reads the network-service list from every selected device, shows only the services that all of
 * them report as table rows, and writes changed Enabled flags back. LoadValues starts one load
 * task per device. ValueForwarderDoneRead counts the replies, and after the last one
 * ProcessReceivedValuesFromValueForwarder parses each device's raw bytes and numbers the labels
 * common to all devices. InitGUI turns that numbering into a value map for the table and fills the
 * Label, Port and Enabled cells of each row. OnValueChanged records Enabled edits in the shared
 * DeviceValueCollection, and SaveValues turns them into at most one write per device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Contains the definitions of a CmConfNetworkServices control (configuration and defaults)
    /// </summary>
    public class CmConfNetworkServices : DynControlManager<object>
    {
        /// <summary>CONF_NETWORK_SERVICES, read and write.</summary>
        public class Codes
        {
            public const OpCode Id_DeviceAccessServices = (OpCode)0x0C620C30;
            public const OpCode Id_DeviceAccessServices_Save = (OpCode)0x0C620C31;
        }

        /// <summary>
        /// Column names of a row; a cell's target combines a row index with one of these through
        /// ControlManagerTools.ComposeTarget.
        /// </summary>
        public class CIDs
        {
            public const string Label = "Label";
            public const string Enabled = "Enabled";
            public const string Port = "Port";
        };

        /// <summary>
        /// Bounds of the platforms whose RCP service change needs a reset: those after Unknown
        /// and before CPP7, i.e. CPP3 to CPP6.
        /// </summary>
        static class Platform
        {
            public const DTPlatform Undef = DTPlatform.Unknown;
            public const DTPlatform Undef7 = DTPlatform.CPP7;
        }

        /// <summary>
        /// Parsed values per device plus the row numbering shared by all devices; the two
        /// dictionaries are inverses of each other and are filled together in
        /// ProcessReceivedValuesFromValueForwarder.
        /// </summary>
        public class DeviceValueCollection : DeviceValueCollectionBase<ValueCollection>
        {
            public Dictionary<string, Int32> ControlIdByServiceLabel = new Dictionary<string, Int32>();
            public Dictionary<Int32, string> ServiceLabelByControlId = new Dictionary<Int32, string>();

            /// <summary>
            /// Clears the row numbering along with the base contents, so a reload numbers rows from
            /// 1 again.
            /// </summary>
            public override void Clear()
            {
                base.Clear();
                ControlIdByServiceLabel.Clear();
                ServiceLabelByControlId.Clear();
            }
        }

        public class ValueCollection : ValueCollectionBase
        {
            public ConfNetworkServices ConfNetworkServices; //raw values

            public ValueCollection()
            {
                ConfNetworkServices = new ConfNetworkServices(null);
            }

            /// <summary>
            /// Returns null when no raw values are held, otherwise whatever the lookup by id
            /// yields.
            /// </summary>
            public ConfNetworkServicesItem GetConfNetworkServicesItem(UInt32 id)
            {
                if (ConfNetworkServices == null)
                {
                    return null;
                }

                return ConfNetworkServices.Get(id);
            }
        }

        #region Attributes
        /// <summary>
        /// Built once by GetClassInfo and shared by all instances.
        /// </summary>
        private static ClassInfo m_classInfo = null;
        /// <summary>
        /// Key and attribute name used to find the table control whose value map defines the rows.
        /// </summary>
        private static string ValmapServices = "ValmapServices";
        private static string ValueMap = "valuemap";
        private List<IDevice> m_devices;
        #endregion
        #region Public


        /// <summary>
        /// Contructor
        /// </summary>
        public CmConfNetworkServices()
        {
            m_control = new object();
            m_needReset = true; //recover from exclusive download crashing navigation
        }

        /// <summary>
        /// Only Enabled edits are recorded for saving, keyed by row index and column name; Label
        /// and Port cells are filled but not saved by this class. A control flagged NeedReset sets
        /// the flag that Reset later clears.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            base.OnValueChanged(iDynControl);
            CmTarget cmTarget = ControlManagerTools.Parse(iDynControl);
            string name = cmTarget.Name;
            if (name == CIDs.Enabled)
            {
                SetValueChanged();
                m_deviceValueCollection.ChangedControls.Add(cmTarget.Index, cmTarget.Name, iDynControl.ValueString);
            }

            if (iDynControl.NeedReset)
            {
                m_needReset = true; //reset on next navigation index row change
            }
        }

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new CmConfNetworkServices();
        }

        public static IDynControl CreateDynControlParams()
        {
            return new CmConfNetworkServices();
        }

        /// <summary>
        /// Creates the shared ClassInfo on the first call; desktop and web controls are both built
        /// by CreateDynControl.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("cmconfnetworkservices");
                m_classInfo.SetProperties(DCProperties.CoverGroupOnError);
                m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
                m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
            }

            return m_classInfo;
        }

        /// <summary>
        /// read the values from the devices
        /// </summary>
        public override void LoadValues()
        {
            // With no device selection nothing is cleared or requested, so the previous values
            // stay in place.
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null)
            {
                return;
            }

            // Old values and the reply counter are cleared before any task can call back, and
            // m_devices fixes how many replies are expected.
            Reset();
            ReceivedCount = 0;
            m_devices = Info.IDynParentControl.IResourceView.Targets.Devices.ToList();

            List<ForwarderValue> forwarderValues = new List<ForwarderValue>
            {
                new ForwarderValue(Codes.Id_DeviceAccessServices, 0, 1u, 5000, 0),
            };
            // One load task per device; each completion arrives in ValueForwarderDoneRead.
            foreach (IDevice device in m_devices)
            {
                new ValueForwarderLoadTask(this, device, forwarderValues, ValueForwarderDoneRead);
            }
        }

        public override void SaveValues()
        {
            BeginSave();
            // The same changed rows are applied to every device, since the edits are not kept per
            // device.
            var changedControls = m_deviceValueCollection.ChangedControls.Values;

            foreach (var deviceAndValueCollection in m_deviceValueCollection)
            {
                ValueCollection valueCollection = deviceAndValueCollection.Value;

                List<ConfNetworkServicesItem> services = new List<ConfNetworkServicesItem>();
                foreach (var changedControl in changedControls)
                {
                    string label = "";
                    // A row ID with no label is skipped, and a device that lacks the label gets no
                    // change for that row.
                    if (m_deviceValueCollection.ServiceLabelByControlId.TryGetValue(changedControl.ControlIndex, out label))
                    {
                        var item = valueCollection.ConfNetworkServices.Get(label);
                        if (item != null)
                        {
                            // Any value that does not convert to true writes 0.
                            item.Enable = GuardedConvert.ToBoolean(changedControl.Value) == true ? 1 : (uint)0;
                            services.Add(item);
                        }
                    }
                }

                // Devices with no matching change get no write; otherwise all changed items are
                // joined into one payload for the save code, and m_requestCount counts each write
                // sent.
                if (services.Count > 0)
                {
                    List<byte> bytes = new List<byte>();

                    foreach (var item in services)
                    {
                        bytes.AddRange(item.GetByteArrayForWrite());
                    }

                    ++m_requestCount;
                    deviceAndValueCollection.Key.WriteDeviceValue(Codes.Id_DeviceAccessServices_Save, 0, bytes.ToArray(), GetValueOptions(null));
                }
            }

            EndSave();
        }

        public override void Reset()
        {
            // Also clears the reset flag set by the constructor or OnValueChanged, the reply count
            // and all device values.
            base.Reset();
            m_needReset = false;
            ReceivedCount = 0;
            m_deviceValueCollection.Clear();
        }
        #endregion
        #region Private

        /// <summary>
        /// Handles ValueForwarderDone read events
        /// </summary>
        /// <param name="device"></param>
        /// <param name="args"></param>
        private void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
        {
            // Replies arriving while the control is frozen are dropped without being counted.
            if (State == ControlState.Freeze)
            {
                return;
            }

            AddErrorMessages(args);
            ReceivedCount++;

            // Acts only when every device has replied. For example, with 3 devices the third
            // callback shows the error on the group if the state is Error by then, and otherwise
            // processes the values.
            if (ReceivedCount == m_devices.Count)
            {
                if (State == ControlState.Error)
                {
                    SetErrorMessageInGroup(ParentControl);
                }
                else
                {
                    ProcessReceivedValuesFromValueForwarder();
                }
            }
        }

        private DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();
        public DeviceValueCollection ServicesValueCollection { get { return m_deviceValueCollection; } }

        private IDynControl m_tableLayoutControlServices;

        /// <summary>
        /// Found lazily through the AttributeInfo registered under ValmapServices with attribute
        /// name valuemap. Once found, the control is cached; until then every access searches again
        /// and may return null.
        /// </summary>
        private IDynControl TableLayoutControlServices
        {
            get
            {
                if (m_tableLayoutControlServices == null)
                {
                    List<AttributeInfo> aiList = null;
                    if (m_registredAttibutesByKey.TryGetValue(ValmapServices, out aiList))
                    {
                        AttributeInfo ai = aiList.FirstOrDefault(aid => aid.AttributeName == ValueMap);
                        if (ai != null)
                        {
                            m_tableLayoutControlServices = ai.TargetIDynControl;
                        }
                    }
                }

                return m_tableLayoutControlServices;
            }
        }

        /// <summary>
        /// shortcut for Translate
        /// </summary>
        /// <param name="text">The text to be translated</param>
        /// <returns></returns>
        private static string tr(string text)
        {
            return Translator.Translate("CmConfNetworkServices", text);
        }

        private void ProcessReceivedValuesFromValueForwarder()
        {
            // For each label, counts how many service entries report it across all devices.
            Dictionary<string, int> allIds = new Dictionary<string, int>();

            foreach (IDevice d in m_devices)
            {
                ValueCollection vc = m_deviceValueCollection.CreateAddValueCollection(d);

                RcpPlusValue valueAccessServicesValue = d.GetDeviceValue((ushort)0x0c62);
                if (valueAccessServicesValue != null)
                {
                    // Replaces the collection made by the constructor with one parsed from this
                    // device's reply; a device without a reply value keeps the constructor's
                    // collection.
                    vc.ConfNetworkServices = new ConfNetworkServices(valueAccessServicesValue.GetByteArray(0));
                    foreach(ConfNetworkServicesItem cnsi in vc.ConfNetworkServices.Items)
                    {
                        Int32 iCount = 0;
                        if (!allIds.TryGetValue(cnsi.Label, out iCount))
                        {
                            allIds.Add(cnsi.Label, 1);
                        }
                        else
                        {
                            allIds[cnsi.Label] = ++iCount;
                        }
                    }
                }
            }

            // Only labels whose count equals the device count get a row, with IDs from 1 in the
            // order the dictionary enumerates them. For example, if two devices report HTTP and
            // RCP and a third reports only HTTP, HTTP gets ID 1 and RCP gets no row.
            Int32 idCount = 1;
            foreach (KeyValuePair<string, int> idKVPs in allIds)
            {
                if (idKVPs.Value == m_devices.Count)
                {
                    m_deviceValueCollection.ControlIdByServiceLabel.Add(idKVPs.Key, idCount);
                    m_deviceValueCollection.ServiceLabelByControlId.Add(idCount, idKVPs.Key);
                    idCount++;
                }
            }

            InitGUI();
        }

        private void InitGUI()
        {
            // Builds the value map as ID=label pairs joined by '|', for example 1=HTTP|2=RCP.
            StringBuilder strbValueMap = new StringBuilder();
            foreach (KeyValuePair<string, int> labelIdValue in m_deviceValueCollection.ControlIdByServiceLabel)
            {                
                if (strbValueMap.Length > 0)
                {
                    strbValueMap.Append('|');
                }

                strbValueMap.Append(string.Format("{0}={1}", labelIdValue.Value, labelIdValue.Key));
            }

            if (TableLayoutControlServices != null)
            {
                //only #iqa gui works with video sdk valuemaps
                TableLayoutControlServices.SetAttribute(ValueMap, strbValueMap.ToString());
                // Layout stays suspended while the cells are filled and is resumed after the loop.
                TableLayoutControlServices.Control?.SuspendLayout();
            }

            // Clears the values held by the registered controls before they are refilled.
            foreach (var registeredControls in m_registeredControlsByKey)
            {
                registeredControls.Value.Reset();
            }

            // Label and Port are taken from the first device with a parsed collection, while
            // Enabled values are added for every device.
            bool bIdsAddedToGui = false;
            foreach (var deviceAndValueCollection in m_deviceValueCollection)
            {
                ValueCollection vc = deviceAndValueCollection.Value;
                if (vc != null && vc.ConfNetworkServices != null)
                {
                    foreach (ConfNetworkServicesItem item in vc.ConfNetworkServices.Items)
                    {
                        Int32 controlIndex = 0;
                        if (m_deviceValueCollection.ControlIdByServiceLabel.TryGetValue(item.Label, out controlIndex))
                        {
                            IDynControl idynCtrl = GetSlave(ControlManagerTools.ComposeTarget(controlIndex, CIDs.Label));
                            if (!bIdsAddedToGui)
                            {
                                idynCtrl.ValueString = item.Label;

                                idynCtrl = GetSlave(ControlManagerTools.ComposeTarget(controlIndex, CIDs.Port));
                                idynCtrl.ValueString = item.UdpTcpPort != 0 ? item.UdpTcpPort.ToString() : "";
                            }

                            // At this point idynCtrl is the Port control for the first device, but
                            // the Label control for later ones, so the needreset attribute is set
                            // on the Enabled cell directly.
                            if (item.Label == "RCP")
                            {
                                // The reset flag is added when any selected device's platform lies
                                // strictly between the two Platform bounds.
                                if (m_devices.Any(d => d.TypeInfo.Platform > Platform.Undef && d.TypeInfo.Platform < Platform.Undef7))
                                {
                                    GetSlave(ControlManagerTools.ComposeTarget(controlIndex, CIDs.Enabled)).SetAttribute("needreset", "true");
                                }
                            }

                            // Each device adds its Enabled state for the row as "true" or "false".
                            AddControlValueByKey(ControlManagerTools.ComposeTarget(controlIndex, CIDs.Enabled), item.Enable > 0 ? "true" : "false");
                        }
                    }

                    bIdsAddedToGui = true;
                }
            }

            if (TableLayoutControlServices != null)
            {
                //only #iqa gui works with video sdk valuemaps
                TableLayoutControlServices.Control?.ResumeLayout();
            }

            // Raised once every cell has been filled.
            SendEventValueReceived();
        }
        #endregion
    }
}
