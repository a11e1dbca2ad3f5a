/*
 * Holds what one pre-position editor shows for a set of devices and drives its asynchronous device
 * reads and writes. Every request carries a text tag and goes through OnValueResponse, which
 * counts answers against the total set by BeginStep or BeginSave. Once the count is reached,
 * CheckLoadStatus moves from step 0 to step 1 or raises a load event, and CheckSaveStatus raises
 * saveDone or saveFailed. Answers from all devices land in the same per-number dictionaries and in
 * m_presetInfo. So when several devices have a number, the last answer sets its title, tour flag
 * and lights. Only one load and one save are counted at a time, because starting another resets
 * the counters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using BiComCmd = Garnerex.DormeTra.ConfigManager.Shared.Constants.BiCom.BiCom;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// The pre-positions (scenes) and tours of the selected domes, read and written over BiCom.
    /// Loading runs in two steps: step 0 reads each device's pre-position table, illuminator setup
    /// and preset function map; step 1 reads title, tour flag and light info of every pre-position
    /// that is set. In ScenesAndCustomTour mode the custom tour download follows step 1.
    /// </summary>
    public class PrepositionsAndToursValues
    {
        /// <summary>
        /// Scenes when any device is a legacy dome. ScenesAndCustomTour only when none is, which
        /// also makes a finished load fetch the custom tour.
        /// </summary>
        public enum ModeEn
        {
            Scenes,
            ScenesAndCustomTour
        }

        /// <summary>
        /// step is 0 or 1, progress is the number of answers received so far, and max is the number
        /// expected in that step.
        /// </summary>
        public delegate void LoadEvent(int step, int progress, int max);
        /// <summary>
        /// reload is true after a delete or a rename, and false after the other writes.
        /// </summary>
        public delegate void SaveEvent(bool reload);

        /// <summary>
        /// loadProgress is raised only in step 1. loadFailed and loadDone are raised once all
        /// answers of a step are in.
        /// </summary>
        public event LoadEvent loadDone;
        public event LoadEvent loadFailed;
        public event LoadEvent loadProgress;
        public event SaveEvent saveDone;
        public event SaveEvent saveFailed;

        /// <summary>
        /// Keyed by pre-position number as sent to the devices. It is filled in step 1 or by
        /// AddScene and shared by all devices.
        /// </summary>
        public Dictionary<int, StringValueContainer> m_svcPrepositionTitle = new Dictionary<int, StringValueContainer>();
        /// <summary>
        /// Tour flag per pre-position number, as read in step 1 or set by SetPrepositionTour.
        /// </summary>
        public Dictionary<int, UInt16ValueContainer> m_ivcPrepositionTour = new Dictionary<int, UInt16ValueContainer>();
        public TourSceneCollection m_tourSceneCollection = new TourSceneCollection();

        /// <summary>Longest custom tour a dome keeps; the control allows no more entries.</summary>
        private const int MaxCustomTourScenes = 64;
        /// <summary>
        /// Map row r is read from address 0x211 + r * 16, so row 2 is at 0x231.
        /// </summary>
        private const int PresetFunctionMapRows = 10;

        /// <summary>
        /// Supplies the ValueOptions that route each answer back to OnValueResponse with its tag.
        /// </summary>
        private IDynControl m_parent;
        private List<IDevice> m_devices = new List<IDevice>();
        /// <summary>
        /// One table per device, sized 128 or 256 before the table request is sent. Answers only
        /// fill tables already in here.
        /// </summary>
        private Dictionary<IDevice, BiComValPrePosition> m_prePositions = new Dictionary<IDevice, BiComValPrePosition>();
        /// <summary>
        /// Missing for a device whose illuminator read failed or returned nothing, which makes both
        /// light properties false.
        /// </summary>
        private Dictionary<IDevice, ushort> m_illuminatorSetup = new Dictionary<IDevice, ushort>();
        /// <summary>
        /// Union over all devices and map rows.
        /// </summary>
        private HashSet<int> m_presetsUsedInMap = new HashSet<int>();
        /// <summary>
        /// Light settings for 256 numbers, held in one object for all devices; Reset replaces it.
        /// </summary>
        private BiComValPrepositionPresetInfo m_presetInfo = new BiComValPrepositionPresetInfo(256);

        /// <summary>
        /// Current load step, 0 or 1, followed by the answers expected and received in it and the
        /// errors that count as failures.
        /// </summary>
        private int m_step;
        private int m_toReceive;
        private int m_received;
        private int m_loadErrors;

        /// <summary>
        /// Same counting for the current save; m_saveReload is passed on to the save event.
        /// </summary>
        private bool m_saveReload;
        private int m_toSave;
        private int m_saved;
        private int m_saveErrors;

        public PrepositionsAndToursValues(IDynControl parent)
        {
            m_parent = parent;
        }

        public ModeEn Mode { get; private set; }

        public int DevicesCount
        {
            get { return m_devices.Count; }
        }

        /// <summary>Every device has a visible white light (illuminator setup 3, 4 or 5).</summary>
        public bool WhiteLightEnabled
        {
            // A device without a stored setup fails the test, and an empty selection gives false.
            get { return m_devices.Count > 0 && m_devices.All(d => IlluminatorSetup(d, 3, 4, 5)); }
        }

        /// <summary>Every device has an IR illuminator.</summary>
        public bool IRLightEnabled
        {
            get { return m_devices.Count > 0 && m_devices.All(d => IlluminatorSetup(d, 2, 4, 5, 6, 7)); }
        }

        /// <summary>
        /// Starts the load and returns true. Returns false, and starts nothing, when a device is not
        /// a dome whose firmware reports its BiCom properties. The out value tells whether
        /// pre-positions may be deleted and overwritten: only domes with the full (256) table.
        /// </summary>
        public bool LoadValues(IEnumerable<IDevice> devices, out bool multipleValuesSelected)
        {
            // Clears earlier values and counters before the devices are replaced.
            Reset();
            m_devices.Clear();
            if (devices != null)
            {
                m_devices.AddRange(devices.Where(d => d != null));
            }
            // True only when no device is a legacy dome. With no devices, All is true, but the
            // method then returns false below.
            multipleValuesSelected = m_devices.All(d => !IsLegacyDome(d));
            Mode = multipleValuesSelected ? ModeEn.ScenesAndCustomTour : ModeEn.Scenes;

            // The out value and Mode are already set when this returns false, and nothing is
            // requested then.
            if (m_devices.Count == 0 || m_devices.Any(d => !d.TypeInfo.FeatureSet.HasFlag(DeviceFeature.PTZ) || !d.Capabilities.TryGetBiCom(out BiComDeviceProperties props)))
            {
                return false;
            }

            // Each device answers once for the table, once for the illuminator and once per map
            // row, 12 in all, so three devices give 36. The total is set before the first request,
            // so quick answers are still counted.
            BeginStep(0, m_devices.Count * (2 + PresetFunctionMapRows));
            foreach (IDevice device in m_devices)
            {
                bool legacy = IsLegacyDome(device);
                m_prePositions[device] = new BiComValPrePosition(legacy ? 128 : 256);
                // Legacy domes get the older table command, matching the 128-entry table created
                // above.
                device.ReadBiComValue(legacy ? BiComCmd.PREPOSITION : BiComCmd.PREPOSITION_V2, m_parent.GetValueOptions(OnValueResponse, "table"));
                device.ReadBiComValue(BiComCmd.ILLUMINATOR_SETUP, m_parent.GetValueOptions(OnValueResponse, "illuminator"));
                for (int row = 0; row < PresetFunctionMapRows; row++)
                {
                    // The row number travels in IntTag and comes back as vo.iTag for the map row
                    // parser.
                    device.ReadBiComValue(string.Format(BiComCmd.MaskLoadValuesCmPrePositioning, 0x211 + (row << 4)), m_parent.GetValueOptions(OnValueResponse, "map").IntTag(row));
                }
            }
            return true;
        }

        /// <summary>
        /// Leaves m_devices, Mode, m_step and the save counters as they are.
        /// </summary>
        public void Reset()
        {
            m_svcPrepositionTitle.Clear();
            m_ivcPrepositionTour.Clear();
            m_prePositions.Clear();
            m_illuminatorSetup.Clear();
            m_presetsUsedInMap.Clear();
            m_presetInfo = new BiComValPrepositionPresetInfo(256);
            m_toReceive = m_received = m_loadErrors = 0;
        }

        /// <summary>Number of pre-position slots all devices have: 128 on the older domes, else 256.</summary>
        public bool GetPresetCount(out int count)
        {
            count = 0;
            if (m_devices.Count == 0)
            {
                return false;
            }
            // The smallest wins: one legacy dome among others gives 128.
            count = m_devices.Min(d => IsLegacyDome(d) ? 128 : 256);
            return true;
        }

        /// <summary>The pre-position is the target of a row of the preset function map.</summary>
        public bool PresetUsedInMap(int index)
        {
            return m_presetsUsedInMap.Contains(index);
        }

        public int GetPrepositionPresetInfoLights(int index)
        {
            return m_presetInfo.GetLights(index);
        }

        public int GetPrepositionPresetInfoIrLights(int index)
        {
            return m_presetInfo.GetIrLights(index);
        }

        public void SetPrepositionPresetInfoLights(int index, bool on)
        {
            m_presetInfo.SetLights(index, on);
        }

        public void SetPrepositionPresetInfoIrLights(int index, bool on)
        {
            m_presetInfo.SetIrLights(index, on);
        }

        public void SetPrepositionTour(int index, bool on)
        {
            UInt16ValueContainer tour;
            if (!m_ivcPrepositionTour.TryGetValue(index, out tour))
            {
                tour = new UInt16ValueContainer();
                m_ivcPrepositionTour.Add(index, tour);
            }
            // Reset runs before the new value is set. The value reaches the devices only through
            // SavePrepositionTour.
            tour.Reset();
            tour.Value = (ushort)(on ? 1 : 0);
        }

        /// <summary>Adds a new pre-position to the list; false if the number is already taken.</summary>
        public bool AddScene(int index, string name)
        {
            // Local only: nothing is sent to the devices. A number already read from any device
            // counts as taken.
            if (m_svcPrepositionTitle.ContainsKey(index))
            {
                return false;
            }
            StringValueContainer title = new StringValueContainer();
            title.Value = name;
            m_svcPrepositionTitle.Add(index, title);
            return true;
        }

        /// <summary>
        /// Stores each camera's current view under the pre-position numbers and writes their names.
        /// </summary>
        public void SaveScene(List<GenericContainer2<int, string>> scenes)
        {
            // Two answers are expected per scene and device, a save-preset read and a title write,
            // so 2 devices and 3 scenes expect 12. With no devices or scenes the total is 0, and
            // saveDone fires at once with reload false.
            BeginSave(false, m_devices.Count * scenes.Count * 2);
            foreach (IDevice device in m_devices)
            {
                foreach (GenericContainer2<int, string> scene in scenes)
                {
                    // Sent as a read, not a write, with the pre-position number as instance. Its
                    // answer counts toward the save just like the title write.
                    device.ReadBiComValue(BiComValue.SetIdInstance(BiComCmd.PREPOSITION_SAVE_PRESET, scene.Value1), m_parent.GetValueOptions(OnValueResponse, "save"));
                    device.WriteBiComValue(BiComValue.SetIdInstance(BiComCmd.PREPOSITION_TITLE, scene.Value1), scene.Value2, m_parent.GetValueOptions(OnValueResponse, "save"));
                }
            }
        }

        /// <summary>Marks the pre-positions deleted on every device, then reloads the list.</summary>
        public void RemoveScene(List<int> indexes)
        {
            // One write per number and device. reload is true, so the saveDone listener is told to
            // read the list again.
            BeginSave(true, m_devices.Count * indexes.Count);
            foreach (IDevice device in m_devices)
            {
                foreach (int index in indexes)
                {
                    device.WriteBiComValue(BiComValue.SetIdInstance(BiComCmd.PREPOSITION_SCENE_DELETED, index), (ushort)1, m_parent.GetValueOptions(OnValueResponse, "save"));
                }
            }
        }

        public void SaveSceneName(int index, string name)
        {
            BeginSave(true, m_devices.Count);
            foreach (IDevice device in m_devices)
            {
                device.WriteBiComValue(BiComValue.SetIdInstance(BiComCmd.PREPOSITION_TITLE, index), name, m_parent.GetValueOptions(OnValueResponse, "save"));
            }
        }

        /// <summary>Moves every camera to the pre-position.</summary>
        public void ShowPreset(int index)
        {
            foreach (IDevice device in m_devices)
            {
                // No OnValueResponse callback is passed, so these requests take no part in the
                // load or save counts.
                device.ReadBiComValue(BiComValue.SetIdInstance(BiComCmd.PREPOSITION_GOTO_PRESET, index), m_parent.GetValueOptions(null));
            }
        }

        public void SavePrepositionTour(int index)
        {
            UInt16ValueContainer tour;
            // An unknown number writes nothing and raises no save event.
            if (m_ivcPrepositionTour.TryGetValue(index, out tour))
            {
                WriteAll(BiComValue.SetIdInstance(BiComCmd.PREPOSITION_TOUR, index), tour.Value);
            }
        }

        public void SavePrepositionWhiteLight(int index)
        {
            // Negative values are written as 0; cast straight to ushort, -1 would become 65535.
            WriteAll(BiComValue.SetIdInstance(BiComCmd.PREPOSITION_VISIBLE_LIGHT_MODE, index), (ushort)Math.Max(0, m_presetInfo.GetLights(index)));
        }

        public void SavePrepositionIrLight(int index)
        {
            WriteAll(BiComValue.SetIdInstance(BiComCmd.PREPOSITION_IR_LIGHT_MODE, index), (ushort)Math.Max(0, m_presetInfo.GetIrLights(index)));
        }

        /// <summary>Uploads the custom tour (0-based pre-position numbers in tour order) to all devices.</summary>
        public void SaveCustomTours(List<int> tours)
        {
            // No BeginSave runs here, so this class raises no save event for it.
            m_tourSceneCollection.SaveCustomTours(m_devices, tours, m_parent);
        }

        #region privates

        /// <summary>The domes whose pre-position table is the older 128-entry one.</summary>
        private static bool IsLegacyDome(IDevice device)
        {
            // The types listed use the 128-entry table and the older table command; every other
            // type has 256 entries.
            switch (device.Type)
            {
                case DeviceType.AUTODOME_7000:
                case DeviceType.AUTODOME_7100:
                case DeviceType.MIC_7000:
                case DeviceType.MIC_7100:
                case DeviceType.MIC_9000:
                    return true;
                default:
                    return false;
            }
        }

        private bool IlluminatorSetup(IDevice device, params int[] setups)
        {
            ushort setup;
            return m_illuminatorSetup.TryGetValue(device, out setup) && setups.Contains(setup);
        }

        private void WriteAll(string cmd, ushort val)
        {
            // One answer is expected per device, with reload false.
            BeginSave(false, m_devices.Count);
            foreach (IDevice device in m_devices)
            {
                device.WriteBiComValue(cmd, val, m_parent.GetValueOptions(OnValueResponse, "save"));
            }
        }

        /// <summary>
        /// Called before the requests of a step go out, so no answer is lost to a later reset.
        /// </summary>
        private void BeginStep(int step, int toReceive)
        {
            m_step = step;
            m_toReceive = toReceive;
            m_received = 0;
            m_loadErrors = 0;
        }

        private void BeginSave(bool reload, int toSave)
        {
            m_saveReload = reload;
            m_toSave = toSave;
            m_saved = 0;
            m_saveErrors = 0;
            // Checked at once, so a save with nothing to send, a total of 0, still reports
            // saveDone.
            CheckSaveStatus();
        }

        private void OnValueResponse(string id, object val, ValueOptions vo)
        {
            string kind = vo.sTag;
            // Save answers are counted for any device and skip the load bookkeeping.
            if (kind == "save")
            {
                if (vo.Error)
                {
                    m_saveErrors++;
                }
                m_saved++;
                CheckSaveStatus();
                return;
            }
            // Answers for devices outside the current selection are dropped without being counted.
            if (vo.Device == null || !m_devices.Contains(vo.Device))
            {
                return;
            }
            // Only the pre-position table and the step 1 values are needed; a dome without
            // illuminator or preset function map still loads.
            if (vo.Error && (kind == "table" || m_step == 1))
            {
                m_loadErrors++;
            }
            else if (!vo.Error && val != null)
            {
                // Error-free answers without a value are counted as received but store nothing.
                SetValue(kind, val, vo);
            }
            m_received++;
            if (m_step == 1)
            {
                // Step 0 reports no progress; only step 1 does.
                SendLoadEvent(loadProgress, m_received);
            }
            CheckLoadStatus();
        }

        private void SetValue(string kind, object val, ValueOptions vo)
        {
            switch (kind)
            {
                case "table":
                    {
                        byte[] arr = (byte[])val;
                        BiComValPrePosition table;
                        // The table takes 16 bytes for 128 entries and 32 for 256. A shorter
                        // answer leaves the table empty, so that device gets no step 1 reads.
                        int bytes = (IsLegacyDome(vo.Device) ? 128 : 256) / 8;
                        // A longer answer carries the standstill times after the table.
                        if (m_prePositions.TryGetValue(vo.Device, out table) && arr.Length >= bytes)
                        {
                            table.SetPrePosition(arr.Take(bytes).ToArray());
                        }
                        break;
                    }
                case "illuminator":
                    m_illuminatorSetup[vo.Device] = Convert.ToUInt16(val);
                    break;
                case "map":
                    {
                        // vo.iTag is the map row number from the request.
                        CmPrePositionMapping.PresetFunctionMapRow row = new CmPrePositionMapping.PresetFunctionMapRow((byte[])val, vo.iTag);
                        // Function 0 means the row is not configured.
                        if (row.Function != 0)
                        {
                            m_presetsUsedInMap.Add(row.PrePosition);
                        }
                        break;
                    }
                case "title":
                    {
                        string title = val.ToString();
                        // An empty title, or one starting with NUL, is shown as a default name
                        // counting from 1: number 4 becomes "Pre-position 5".
                        if (title.Length == 0 || title.StartsWith("\0", StringComparison.Ordinal))
                        {
                            title = string.Format(Translator.Translate("PrepositionsAndTours", "Pre-position {0}"), vo.iTag + 1);
                        }
                        StringValueContainer svc;
                        // Stored only when step 1 created the container for this number.
                        if (m_svcPrepositionTitle.TryGetValue(vo.iTag, out svc))
                        {
                            svc.Value = title;
                        }
                        break;
                    }
                case "tour":
                    {
                        UInt16ValueContainer ivc;
                        if (m_ivcPrepositionTour.TryGetValue(vo.iTag, out ivc))
                        {
                            ivc.Value = Convert.ToUInt16(val);
                        }
                        break;
                    }
                case "info":
                    // The same info object takes every device's answer for the number.
                    m_presetInfo.Set((byte[])val, vo.iTag);
                    break;
            }
        }

        private void CheckLoadStatus()
        {
            // Nothing happens until every expected answer of the step is in.
            if (m_received < m_toReceive)
            {
                return;
            }
            if (m_loadErrors > 0)
            {
                // Any counted error ends the load, so step 1 is never started after a failed step
                // 0.
                SendLoadEvent(loadFailed, m_received);
                return;
            }
            if (m_step == 0)
            {
                // After step 0, the set pre-positions are known and step 1 starts.
                LoadPrepositions();
                return;
            }
            // loadDone comes before the custom tour download starts, with max as the step 1 total.
            SendLoadEvent(loadDone, m_received);
            // The list is built once the custom tour is in as well (downloadDone).
            if (Mode == ModeEn.ScenesAndCustomTour)
            {
                m_tourSceneCollection.LoadCustomTours(m_devices, MaxCustomTourScenes, m_parent);
            }
        }

        /// <summary>Step 1: title, tour flag and light info of every pre-position that is set.</summary>
        private void LoadPrepositions()
        {
            // Three reads per set pre-position of each device: 5 set on one device and 2 on
            // another expect 21. A number set on both devices is read from both.
            BeginStep(1, m_prePositions.Sum(kv => kv.Value.PrePositionSetList.Count) * 3);
            SendLoadEvent(loadProgress, 0);
            foreach (KeyValuePair<IDevice, BiComValPrePosition> kv in m_prePositions.ToList())
            {
                foreach (int n in kv.Value.PrePositionSetList)
                {
                    // Containers are added once per number and shared by every device that has
                    // that number.
                    if (!m_svcPrepositionTitle.ContainsKey(n))
                    {
                        m_svcPrepositionTitle.Add(n, new StringValueContainer());
                        m_ivcPrepositionTour.Add(n, new UInt16ValueContainer());
                    }
                    kv.Key.ReadBiComValue(BiComValue.SetIdInstance(BiComCmd.PREPOSITION_TITLE, n), m_parent.GetValueOptions(OnValueResponse, "title").IntTag(n));
                    kv.Key.ReadBiComValue(BiComValue.SetIdInstance(BiComCmd.PREPOSITION_TOUR, n), m_parent.GetValueOptions(OnValueResponse, "tour").IntTag(n));
                    kv.Key.ReadBiComValue(BiComValue.SetIdInstance(BiComCmd.PREPOSITION_PRESET_INFO, n), m_parent.GetValueOptions(OnValueResponse, "info").IntTag(n));
                }
            }
            // Without any pre-position there is nothing to wait for.
            CheckLoadStatus();
        }

        private void CheckSaveStatus()
        {
            if (m_saved < m_toSave)
            {
                return;
            }
            // Any failed answer makes the event saveFailed, and the event may have no listener.
            SaveEvent handler = m_saveErrors > 0 ? saveFailed : saveDone;
            if (handler != null)
            {
                handler(m_saveReload);
            }
        }

        private void SendLoadEvent(LoadEvent handler, int progress)
        {
            if (handler != null)
            {
                // Reports the current step and its expected total.
                handler(m_step, progress, m_toReceive);
            }
        }

        #endregion
    }
}
