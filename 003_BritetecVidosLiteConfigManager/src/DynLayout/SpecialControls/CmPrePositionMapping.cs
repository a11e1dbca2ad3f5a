/*
 * Reads, shows and writes a ten-row table that links camera pre positions to actions and
 * functions, for every device of the parent view at once. LoadValues sends one function-support
 * read and ten row reads per device; AddValue routes each answer by its option tag into the shared
 * m_deviceValueCollection, and once loading ends OnValuesLoaded calls InitGUI to fill the dynamic
 * controls. OnValueChanged records user edits in ChangedControls, which SaveValues later applies
 * to the cached row bytes of each device before writing those rows back. The Defaults control
 * instead sends a reset write to every device, and the parent is reloaded when that save
 * completes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class CmPrePositionMapping : DynControlManager<object>
    {
        public CmPrePositionMapping()
        {
            // The manager's generic argument is object, so m_control is given a plain object.
            m_control = new System.Object();
        }

        /// <summary>
        /// Rows are 0-based in the device data but 1-based in control targets, so code moves
        /// between them with +1 or -1.
        /// </summary>
        private const int PresetFunctionMapRowCount = 10;

        /// <summary>
        /// Snapshot of the target devices taken in LoadValues; InitGUI uses its count and
        /// SetMappedPresetsToDefault walks it, so both follow the last load.
        /// </summary>
        private ArrayList m_devices = new ArrayList();
        private DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();

        static string ValmapServices = "ValmapPrePositionMapping";
        static string ValueMap = "valuemap";
        private IDynControl m_tableLayoutPrePositionMapping;
        /// <summary>
        /// Looked up lazily and cached once found; if the attribute is not registered yet, it stays
        /// null and the lookup is retried on the next access.
        /// </summary>
        private IDynControl TableLayoutPrePositionMappings
        {
            get
            {
                if (m_tableLayoutPrePositionMapping == null)
                {
                    List<AttributeInfo> list = null;
                    if (m_registredAttibutesByKey.TryGetValue(ValmapServices, out list))
                    {
                        AttributeInfo attributeInfo = list.FirstOrDefault(ai => ai.AttributeName == ValueMap);
                        if (attributeInfo != null)
                        {
                            m_tableLayoutPrePositionMapping = attributeInfo.TargetIDynControl;
                        }
                    }
                }
                return m_tableLayoutPrePositionMapping;
            }
        }

        private static string tr(string text)
        {
            return Britetec.Translator.Translate("CmPrePositionMapping", text);
        }

        public override void LoadValues()
        {
            // Returns before Reset, so with no devices the previously loaded values and state stay
            // as they were.
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null)
            {
                return;
            }
            Reset();
            BeginLoad(0);
            m_devices.Clear();
            foreach (IDevice device in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                m_devices.Add(device);
            }
            // Each device gets 1 + PresetFunctionMapRowCount = 11 reads, so three devices raise
            // m_requestCount by 33.
            foreach (IDevice device in m_devices)
            {
                // Read functions map
                m_requestCount++;
                device.ReadBiComValue("bicom:0006021001a", GetValueOptions("bicom:0006021001a"));
                // Read bytes of mapping
                for (int iii = 0; iii < PresetFunctionMapRowCount; iii++)
                {
                    m_requestCount++;
                    // Row addresses step by 0x10: row 0 reads "bicom:0006021101a" and row 2 reads
                    // "bicom:0006023101a". The shared tag "bicom:000602.101a" lets AddValue
                    // recognise every row answer, which then expects the row number in vo.iTag.
                    device.ReadBiComValue(string.Format("bicom:0006{0:X4}01a", 0x211 + (iii << 4)), GetValueOptions("bicom:000602.101a").IntTag(iii));
                }
            }
            EndLoad();
        }

        public override void SaveValues()
        {
            BeginSave();

            // The same set of edited controls is applied to every device, so one edit changes that
            // row on all devices that returned it.
            var changedControlValues = m_deviceValueCollection.ChangedControls.Values;
            foreach (var oneDeviceValues in m_deviceValueCollection)
            {
                var deviceValueCollection = oneDeviceValues.Value;

                var presetFunctionMapRowsToSave = new HashSet<PresetFunctionMapRow>();
                foreach (var oneChangedControlValue in changedControlValues)
                {
                    // Control indexes are 1-based, so control 3 edits row 2; rows a device never
                    // returned give null and are skipped for that device.
                    var presetFunctionMapRow = deviceValueCollection.GetPresetFunctionMapRow(oneChangedControlValue.ControlIndex - 1);
                    if (presetFunctionMapRow != null)
                    {
                        switch (oneChangedControlValue.ControlId)
                        {
                            case CIDs.Action:
                                presetFunctionMapRow.Action = GuardedConvert.ToUInt16(oneChangedControlValue.Value, 10);
                                break;
                            case CIDs.PrePosition:
                                // The combo shows pre positions from 1, the device stores them
                                // from 0, so a selected "5" is stored as 4.
                                presetFunctionMapRow.PrePosition = (ushort)(GuardedConvert.ToUInt16(oneChangedControlValue.Value, 10) - 1);
                                break;
                            case CIDs.Function:
                                presetFunctionMapRow.Function = GuardedConvert.ToUInt16(oneChangedControlValue.Value, 10);
                                break;
                        }
                        // The HashSet holds each row object once even when several of its columns
                        // changed, so each row is written a single time.
                        presetFunctionMapRowsToSave.Add(presetFunctionMapRow);
                    }
                }
                foreach (var presetFunctionMapRow in presetFunctionMapRowsToSave)
                {
                    presetFunctionMapRow.CheckSettings();
                    m_requestCount++;
                    // Writes use the read address with 02a in place of 01a; row 2 goes to
                    // "bicom:0006023102a" and carries the whole cached 8-byte record with the
                    // edited fields in it.
                    oneDeviceValues.Key.WriteBiComValue(string.Format("bicom:0006{0:X4}02a", 0x211 + (presetFunctionMapRow.Index << 4)), presetFunctionMapRow.ByteArray, GetValueOptions(null));
                }
            }
            EndSave();
        }

        /// <summary>
        /// Set when the Defaults reset was sent, so that OnValuesSaved reloads the parent
        /// afterwards; Reset clears it.
        /// </summary>
        private bool m_setMappedPresetsToDefault = false;

        protected override void OnValuesLoaded()
        {
            if (State == ControlState.Loaded)
            {
                // Show data
                InitGUI();
            }
        }

        protected override void OnValuesSaved()
        {
            if (m_setMappedPresetsToDefault)
            {
                // After the reset write the cached rows no longer match the devices, so the whole
                // parent view is read again.
                Info.IDynParentControl.LoadValues(null);
            }
        }

        private void InitGUI()
        {
            // Set valuemap of pre position mapping table
            var strPrePositionStringList = new StringBuilder();
            // Builds "1=1|2=2|...|10=10", the same 1-based numbering that SaveValues converts
            // back.
            for (int i = 1; i <= 10; i++)
            {
                if (strPrePositionStringList.Length > 0)
                {
                    strPrePositionStringList.Append('|');
                }
                strPrePositionStringList.Append($"{i}={i}"); // pre positions are usable with 1-base
            }
            if (TableLayoutPrePositionMappings != null)
            {
                TableLayoutPrePositionMappings.SetAttribute(ValueMap, strPrePositionStringList.ToString());
            }

            // Reset dyn controls coming from the attributes!
            foreach (var registeredControl in m_registeredControlsByKey)
            {
                // Clears values left in the slave controls from an earlier load before the new
                // ones are added.
                registeredControl.Value.Reset();
            }

            // Only functions reported by every loaded device get into the combo list; with two
            // devices a function whose bit both set has count 2 and is shown, one set by a single
            // device has count 1 and is left out.
            string valuemap = m_deviceValueCollection.PresetFunctionMap.CreateComboBoxValueMap(m_devices.Count);
            for (int j = 1; j <= PresetFunctionMapRowCount; j++)
            {
                GetSlave(ControlManagerTools.ComposeTarget(j, CIDs.Function)).SetAttribute("valuemap", valuemap);
            }

            foreach (var devValues in m_deviceValueCollection.Values)
            {
                for (int i = 1; i <= PresetFunctionMapRowCount; i++)
                {
                    var presetFunctionMapRow = devValues.GetPresetFunctionMapRow(i - 1);
                    if (presetFunctionMapRow != null)
                    {
                        // A stored Action of 0 is shown as 129, the same value CheckSettings
                        // writes before saving.
                        AddControlValueByKey(ControlManagerTools.ComposeTarget(i, CIDs.Action), presetFunctionMapRow.Action > 0 ? presetFunctionMapRow.Action.ToString() : "129");
                        // Stored 0-based, so a device value of 4 is shown as pre position 5.
                        AddControlValueByKey(ControlManagerTools.ComposeTarget(i, CIDs.PrePosition), (presetFunctionMapRow.PrePosition + 1).ToString());
                        AddControlValueByKey(ControlManagerTools.ComposeTarget(i, CIDs.Function), presetFunctionMapRow.Function.ToString());
                    }
                }
            }
        }

        protected override void OnValueChanged(IDynControl iDynControl)
        {
            base.OnValueChanged(iDynControl);
            var ct = ControlManagerTools.Parse(iDynControl);
            switch (ct.Name)
            {
                case CIDs.Action:
                case CIDs.PrePosition:
                case CIDs.Function:
                    // The control's own flag is cleared and the change is tracked at manager level
                    // instead, as a (row index, column, text) entry that SaveValues reads.
                    iDynControl.IsValueChanged = false;
                    SetValueChanged();
                    m_deviceValueCollection.ChangedControls.Add(ct.Index, ct.Name, iDynControl.ValueString);
                    break;
                case CIDs.Defaults:
                    // Sends the reset write at once rather than waiting for a save of the edited
                    // rows.
                    SetMappedPresetsToDefault();
                    break;
            }
        }

        private void SetMappedPresetsToDefault()
        {
            BeginSave();
            m_setMappedPresetsToDefault = true;

            foreach (IDevice device in m_devices)
            {
                m_requestCount++;
                // The write carries no value bytes; each device is counted as one request like the
                // other writes.
                device.WriteBiComValue("bicom:0006021008a", null, GetValueOptions(null));
            }
            EndSave();
        }

        public class CIDs
        {
            public const string Action = "Action";
            public const string PrePosition = "PrePosition";
            public const string Function = "Function";

            public const string Defaults = "Defaults";
        }

        /* Class info */
        static ClassInfo m_classInfo = null;

        /// <summary>
        /// The attributes are not used; every instance starts empty and is filled by LoadValues.
        /// </summary>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new CmPrePositionMapping();
        }

        public static IDynControl CreateDynControlParams()
        {
            return new CmPrePositionMapping();
        }

        /// <summary>
        /// Built once on first use and shared; desktop and web creation both go through
        /// CreateDynControl.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("cmprepositionmapping");
                m_classInfo.SetProperties(DCProperties.CoverGroupOnError);
                m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CmPrePositionMapping.CreateDynControl);
                m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(CmPrePositionMapping.CreateDynControl);
            }
            return m_classInfo;
        }

        public override ClassInfo ClassInfo
        {
            get
            {
                return GetClassInfo();
            }
        }

        public override void Reset()
        {
            base.Reset();
            m_setMappedPresetsToDefault = false;
            // Clears both the per-device rows and the function counts, so a later load counts
            // support from zero.
            m_deviceValueCollection.Clear();
        }

        /// <summary>
        /// Answers without a tag, or with a tag other than the two read keys, return before
        /// ReceivedCount is raised.
        /// </summary>
        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            if (vo == null || vo.Tag == null) return;

            switch (vo.Tag.ToString())
            {
                case "bicom:0006021001a":
                    // Function map
                    m_deviceValueCollection.PresetFunctionMap.AddMap((byte[])val);
                    break;
                case "bicom:000602.101a":
                    {
                        // Preset function map individual
                        var deviceValueCollection = m_deviceValueCollection.CreateAddValueCollection(vo.Device);
                        // Row answers are stored per device, keyed by the row number taken from
                        // vo.iTag.
                        deviceValueCollection.AddPresetFunctionMapRow((byte[])val, vo.iTag);
                        break;
                    }
                default:
                    return;
            }
            ReceivedCount++;
            CheckReceiveStatus();
        }

        public class DeviceValueCollection : DeviceValueCollectionBase<ValueCollection>
        {
            public override void Clear()
            {
                base.Clear();
                PresetFunctionMap.Clear();
            }

            /// <summary>
            /// Shared across all devices, since it counts how many devices support each function.
            /// </summary>
            public PresetFunctionMap PresetFunctionMap = new PresetFunctionMap();
        }

        public class ValueCollection : ValueCollectionBase
        {
            /// <summary>
            /// Keyed by 0-based row number, at most one entry per row.
            /// </summary>
            public Dictionary<int, PresetFunctionMapRow> PresetFunctionMapRows = new Dictionary<int, PresetFunctionMapRow>();

            public void AddPresetFunctionMapRow(byte[] arr, int index)
            {
                // If a row arrives twice, the first copy is kept and later ones are ignored.
                if (PresetFunctionMapRows.ContainsKey(index))
                {
                    return;
                }
                PresetFunctionMapRows.Add(index, new PresetFunctionMapRow(arr, index));
            }

            public PresetFunctionMapRow GetPresetFunctionMapRow(int index)
            {
                PresetFunctionMapRow presetFunctionMapRow = null;
                if (!PresetFunctionMapRows.TryGetValue(index, out presetFunctionMapRow))
                {
                    return null;
                }
                return presetFunctionMapRow;
            }
        }

        public class PresetFunctionMap
        {
            /// <summary>
            /// Static and filled only by the first instance, so all maps share one table and its
            /// texts keep the translation active at that time; the keys 0 to 53 give 54 entries.
            /// </summary>
            public static Dictionary<int, string> Functions = new Dictionary<int, string>();
            /// <summary>
            /// Maps a function number to how many device answers had its bit set.
            /// </summary>
            public Dictionary<int, int> FunctionsMap = new Dictionary<int, int>();

            public PresetFunctionMap()
            {
                if (Functions.Count > 0)
                {
                    return;
                }
                Functions.Add(0, CmPrePositionMapping.tr("Not configured"));
                Functions.Add(1, CmPrePositionMapping.tr("Start auto pan"));
                Functions.Add(2, CmPrePositionMapping.tr("Start auto pan with limit"));
                Functions.Add(3, CmPrePositionMapping.tr("Stop auto pan"));
                Functions.Add(4, CmPrePositionMapping.tr("Start custom tour"));
                Functions.Add(5, CmPrePositionMapping.tr("Stop custom tour"));
                Functions.Add(6, CmPrePositionMapping.tr("Start tour"));
                Functions.Add(7, CmPrePositionMapping.tr("Stop tour"));
                Functions.Add(8, CmPrePositionMapping.tr("Start Tour A"));
                Functions.Add(9, CmPrePositionMapping.tr("Stop Tour A"));
                Functions.Add(10, CmPrePositionMapping.tr("Start Tour B"));
                Functions.Add(11, CmPrePositionMapping.tr("Stop Tour B"));
                Functions.Add(12, CmPrePositionMapping.tr("Compass on"));
                Functions.Add(13, CmPrePositionMapping.tr("Compass off"));
                Functions.Add(14, CmPrePositionMapping.tr("Azimuth on"));
                Functions.Add(15, CmPrePositionMapping.tr("Azimuth off"));
                Functions.Add(16, CmPrePositionMapping.tr("Stabilization auto"));
                Functions.Add(17, CmPrePositionMapping.tr("Stabilization on"));
                Functions.Add(18, CmPrePositionMapping.tr("Stabilization off"));
                Functions.Add(19, CmPrePositionMapping.tr("HDR auto"));
                Functions.Add(20, CmPrePositionMapping.tr("HDR on"));
                Functions.Add(21, CmPrePositionMapping.tr("HDR off"));
                Functions.Add(22, CmPrePositionMapping.tr("Night mode auto"));
                Functions.Add(23, CmPrePositionMapping.tr("Night mode on"));
                Functions.Add(24, CmPrePositionMapping.tr("Night mode off"));
                Functions.Add(25, CmPrePositionMapping.tr("Gamma mode on"));
                Functions.Add(26, CmPrePositionMapping.tr("Gamma mode off"));
                Functions.Add(27, CmPrePositionMapping.tr("Gamma mode smart 1"));
                Functions.Add(28, CmPrePositionMapping.tr("Gamma mode smart 2"));
                Functions.Add(29, CmPrePositionMapping.tr("Gamma mode smart 3"));
                Functions.Add(30, CmPrePositionMapping.tr("IR focus correction on"));
                Functions.Add(31, CmPrePositionMapping.tr("IR focus correction off"));
                Functions.Add(32, CmPrePositionMapping.tr("OSD feedback on"));
                Functions.Add(33, CmPrePositionMapping.tr("OSD feedback off"));
                Functions.Add(34, CmPrePositionMapping.tr("IR mode on"));
                Functions.Add(35, CmPrePositionMapping.tr("IR mode off"));
                Functions.Add(36, CmPrePositionMapping.tr("IR mode auto"));
                Functions.Add(37, CmPrePositionMapping.tr("White light on"));
                Functions.Add(38, CmPrePositionMapping.tr("White light off"));
                Functions.Add(39, CmPrePositionMapping.tr("White light inhibit on"));
                Functions.Add(40, CmPrePositionMapping.tr("White light inhibit off"));
                Functions.Add(41, CmPrePositionMapping.tr("Intelligent Tracking on"));
                Functions.Add(42, CmPrePositionMapping.tr("Intelligent Tracking off"));
                Functions.Add(43, CmPrePositionMapping.tr("Privacy mask on"));
                Functions.Add(44, CmPrePositionMapping.tr("Privacy mask off"));
                Functions.Add(45, CmPrePositionMapping.tr("Acknowledge alarms"));
                Functions.Add(46, CmPrePositionMapping.tr("Wiper continuous"));
                Functions.Add(47, CmPrePositionMapping.tr("Wiper intermittent"));
                Functions.Add(48, CmPrePositionMapping.tr("Wiper one shot"));
                Functions.Add(49, CmPrePositionMapping.tr("Wiper off"));
                Functions.Add(50, CmPrePositionMapping.tr("Washer on"));
                Functions.Add(51, CmPrePositionMapping.tr("Washer off"));
                Functions.Add(52, CmPrePositionMapping.tr("Store sector offset"));
                Functions.Add(53, CmPrePositionMapping.tr("Clear sector offset"));
            }

            public void Clear()
            {
                FunctionsMap.Clear();
            }

            public void AddMap(byte[] arr)
            {
                if (arr == null)
                {
                    return;
                }
                // BitArray numbers bits from the lowest bit of byte 0, so function 9 is bit 1 of
                // byte 1; covering all 54 functions needs at least 7 bytes.
                BitArray bitArray = new BitArray(arr);
                for (int iii = 0; iii < Functions.Count; iii++)
                {
                    if (bitArray.Get(iii))
                    {
                        Int32 val = 0;
                        // The first device with the bit adds the key with count 1; every further
                        // device raises it by one.
                        if (!FunctionsMap.TryGetValue(iii, out val))
                        {
                            FunctionsMap.Add(iii, 1);
                        }
                        else
                        {
                            val++;
                            FunctionsMap[iii] = val;
                        }
                    }
                }
            }

            public String CreateComboBoxValueMap(int devCnt)
            {
                StringBuilder sb = new StringBuilder();
                foreach (var oneFunctionMap in FunctionsMap)
                {
                    // A function is listed only when its count equals the number of devices, so an
                    // empty device list matches nothing counted and gives an empty string.
                    if (oneFunctionMap.Value == devCnt)
                    {
                        // is supported by all devices so take over to control
                        if (sb.Length > 0)
                        {
                            sb.Append("|");
                        }
                        sb.Append($"{oneFunctionMap.Key}={Functions[oneFunctionMap.Key]}");
                    }
                }
                return sb.ToString();
            }
        }

        public class PresetFunctionMapRow
        {
            /// <summary>
            /// Each row is an 8-byte record; any other length, or no data, makes every field read
            /// as 0.
            /// </summary>
            private ushort Get(int index)
            {
                if (m_value == null || m_value.Length != 8)
                {
                    return 0;
                }
                return ConvertArray.ToUInt16(m_value, index);
            }
            private void Set(int index, ushort value)
            {
                ConvertArray.FromUInt16(ref m_value, index, value);
            }

            /// <summary>
            /// pre position count starts at 0
            /// </summary>
            public ushort PrePosition { get { return Get(0); } set { Set(0, value); } }
            /// <summary>
            /// Action is the 16-bit value at byte offset 2, between PrePosition at 0 and Function
            /// at 4.
            /// </summary>
            public ushort Action { get { return Get(2); } set { Set(2, value); } }
            public ushort Function { get { return Get(4); } set { Set(4, value); } }
            /// <summary>
            /// Returns the cached array itself, so SaveValues sends the received bytes with only
            /// the set fields changed.
            /// </summary>
            public Byte[] ByteArray { get { return m_value; } }

            /// <summary>
            /// 0-based row number, used to build the write address in SaveValues.
            /// </summary>
            public int Index;
            private byte[] m_value;

            public PresetFunctionMapRow(byte[] val, int index)
            {
                m_value = val;
                Index = index;
            }

            public void CheckSettings()
            {
                // A zero Action is replaced by 129 before writing, matching how InitGUI shows a
                // zero Action.
                if (Action == 0)
                {
                    Action = 129;
                }
            }
        }
    }
}
