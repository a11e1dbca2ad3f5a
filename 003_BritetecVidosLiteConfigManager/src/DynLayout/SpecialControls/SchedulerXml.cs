/*
 * Builds an XML fragment that describes a camera recording schedule. It has a Weekdays section of
 * time-span entries and a Holidays section of holiday entries; each entry carries recording and
 * vca child elements, plus scene for weekdays, whose text is the selected profile's name.
 * SetSchedulerValues copies the profile name tables from the settings, then fills the weekday
 * section and, only if that succeeds, the holiday section. Both fill methods register each
 * distinct profile combination in m_usedProfiles under its ProfileSet hash, and SceneModeSchedule
 * groups time slots by that hash into spans. Enable and the VCADisabled setter then add or remove
 * mode="disabled" on nodes already built, and ToString returns the finished markup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class SchedulerXml
    {
        private enum AttributeValues
        {
            Disabled,
            Readonly,
            True,
            TimeFormat,
            DateFormat
        }
        private enum EventAttributes
        {
            ID,
            StartTime,
            EndTime,
            Days,
            Mode,
            Multiple,
            Selected,
            Label,
            Removable
        }
        private enum Mode
        {
            Weekdays,
            Holidays,
            Unknown
        }
        private enum Profile
        {
            Recording,
            VCA,
            Scene
        }

        /// <summary>
        /// Per profile kind, maps a profile number to the text written into its element. Each entry
        /// stays empty until SetSchedulerValues replaces it with a copy of the settings table, so
        /// CreateProfile called before that writes elements with no text.
        /// </summary>
        private Dictionary<Profile, Dictionary<int, string>> m_profiles = new Dictionary<Profile, Dictionary<int, string>>
        {
            { Profile.Recording, new Dictionary<int, string>() },
            { Profile.VCA, new Dictionary<int, string>() },
            { Profile.Scene, new Dictionary<int, string>() }
        };
        /// <summary>
        /// Becomes false once Enable is asked to disable or recording is reported running; only
        /// Enable reads or writes it.
        /// </summary>
        private bool m_enabled = true;
        private bool m_vcaDisabled = false;
        private Dictionary<Mode, bool> m_changed = new Dictionary<Mode, bool>() { { Mode.Holidays, false }, { Mode.Weekdays, false } };
        private SharedSettingsRS m_sharedSettingsRS;
        private static Dictionary<AttributeValues, string> s_attrValues = new Dictionary<AttributeValues, string>()
        {
            { AttributeValues.True, "true" },
            { AttributeValues.Disabled, "disabled" },
            { AttributeValues.Readonly, "readonly" },
            { AttributeValues.TimeFormat, "{0:D2}:{1:D2}" },
            { AttributeValues.DateFormat, "yyyy-MM-DD," }
        };
        private static Dictionary<EventAttributes, string> s_attr = new Dictionary<EventAttributes, string>()
        {
            { EventAttributes.StartTime, "startTime" },
            { EventAttributes.EndTime, "endTime" },
            { EventAttributes.Days, "days" },
            { EventAttributes.Mode, "mode" },
            { EventAttributes.Multiple, "multiple" }
        };
        /// <summary>
        /// Index 0 names the section element and index 1 names the entry element that
        /// CreateTimeSpan(Mode) creates inside it.
        /// </summary>
        private static Dictionary<Mode, string[]> s_modeNames = new Dictionary<Mode, string[]>()
        {
            { Mode.Weekdays, new [] { "Weekdays", "time-span" } },
            { Mode.Holidays, new [] { "Holidays", "holiday" } }
        };
        private static Dictionary<Profile, string> s_profileNames = new Dictionary<Profile, string>()
        {
            { Profile.Recording, "recording" },
            { Profile.VCA, "vca" },
            { Profile.Scene, "scene" }
        };

        private XmlDocumentFragment m_xmlFragment;
        private XmlElement m_weekdays;
        private XmlElement m_holidays;
        /// <summary>
        /// Every node is created from this one shared document, because XmlNode.AppendChild accepts
        /// only nodes owned by the same document as the fragment.
        /// </summary>
        private static XmlDocument s_doc = new XmlDocument();

        /// <summary>
        /// Keyed by ProfileSet.GetHashCode so that a slot's hash can be turned back into its
        /// recording, VCA and scene values when spans are written; the first set registered for a
        /// hash is the one kept.
        /// </summary>
        private Dictionary<int, ProfileSet> m_usedProfiles = new Dictionary<int, ProfileSet>();
        /// <summary>
        /// Passed to GetHolidaysPeriods as a callback. It registers the recording/VCA pair with
        /// Scene left at 0, so holiday hashes never carry a scene.
        /// </summary>
        private void CheckProfile(byte recording, byte vca)
        {
            var profile = new ProfileSet(recording, vca);
            var hash = profile.GetHashCode();
            if (!m_usedProfiles.ContainsKey(hash))
                m_usedProfiles.Add(hash, profile);
        }
        /// <summary>
        /// Reads holiday data per camera and appends one holiday entry per grouped period, without
        /// merging cameras as the weekday pass does. Returns false if any camera's periods can't be
        /// read, but still processes the remaining cameras and appends the closing bare element in
        /// every case. Reads m_sharedSettingsRS, which SetSchedulerValues assigns.
        /// </summary>
        public bool SetSchedulerValuesHolidays(SharedSettingsRS settings)
        {
            var ret = true;
            foreach (Camera cam in settings.Target.Cameras)
            {
                Func<bool> isIntervalAvailable = () => true;
                List<Controls.HolidaysPeriod> holidaysPeriods = new List<Controls.HolidaysPeriod>();
                bool isDome = false;
                // Arguments are evaluated before the call, so isDome already holds VCAByDay's
                // result when the dome check below runs; the lambda accepts every interval.
                if (!settings.GetHolidaysPeriods(cam, settings.RecByDay(cam, 6, 0), settings.VCAByDay(cam, 6, out isDome),
                    isIntervalAvailable,
                    CheckProfile,
                    out holidaysPeriods, null))
                    ret = false;
                else
                {
                    if (isDome || m_sharedSettingsRS.IsDome)
                        VCADisabled = true;
                    foreach (var item in SceneModeSchedule.DaysAsTokenForProfiles(holidaysPeriods))
                    {
                        // The indexer requires the grouped key to be a hash that CheckProfile
                        // registered during GetHolidaysPeriods; holiday spans get no scene
                        // element.
                        var profile = m_usedProfiles[item.Key.Value];
                        m_holidays.AppendChild(CreateTimeSpan(item.Key.StartSpan, item.Key.EndSpan,
                            item.Value,
                            Mode.Holidays,
                            profile.Recording, profile.VCA));
                    }
                }
            }
            // Closing entry with no attributes or children, written after all periods.
            m_holidays.AppendChild(CreateTimeSpan(Mode.Holidays));
            return ret;
        }
        private string tr(string text)
        {
            return Translator.Translate("ScheduleControl", text);
        }
        public SchedulerXml()
        {
            m_xmlFragment = s_doc.CreateDocumentFragment();
            m_weekdays = s_doc.CreateElement(s_modeNames[Mode.Weekdays][0]);
            m_holidays = s_doc.CreateElement(s_modeNames[Mode.Holidays][0]);
            m_xmlFragment.AppendChild(m_weekdays);
            m_xmlFragment.AppendChild(m_holidays);
        }
        public event Action toggleRecording
        {
            add { }
            remove { }
        }

        public bool SetSchedulerValues(SharedSettingsRS settings)
        {
            m_sharedSettingsRS = settings;
            m_profiles[Profile.Recording] = new Dictionary<int, string>(settings.RecordingProfiles);
            m_profiles[Profile.VCA] = new Dictionary<int, string>(settings.VcaProfiles);
            m_profiles[Profile.Scene] = new Dictionary<int, string>(settings.SceneModesList);

            // The && short-circuits: if the weekday pass fails, the holiday section stays empty
            // and the whole schedule is disabled.
            var ret = SetSchedulerValuesWeekdays(settings) && SetSchedulerValuesHolidays(settings);
            if (!ret)
                Enable(settings, false);
            return ret;
        }

        /// <summary>
        /// Setting true stamps mode="disabled" on every vca node already built. CreateProfile
        /// stamps vca nodes made later, and Enable leaves vca nodes out so they stay disabled.
        /// </summary>
        private bool VCADisabled
        {
            set
            {
                m_vcaDisabled = value;
                if (value)
                    foreach (XmlElement node in GetNodes(new[] { s_profileNames[Profile.VCA] }))
                        node.SetAttribute(s_attr[EventAttributes.Mode], s_attrValues[AttributeValues.Disabled]);
            }
            get
            {
                return m_vcaDisabled;
            }
        }

        /// <summary>
        /// Acts only on nodes that exist at call time, and a save call returns without touching
        /// anything. Enabling is refused while the first entry of RecordingRunning is true.
        /// Enabling removes mode only where it equals "disabled"; disabling overwrites it on every
        /// section, entry and profile element.
        /// </summary>
        public void Enable(SharedSettingsRS settings, bool enabled = true, bool isSave = false)
        {
            if (isSave)
                return;
            m_enabled = enabled && !settings.RecordingRunning[0];
            string attribute = s_attr[EventAttributes.Mode];
            string attributeValue = s_attrValues[AttributeValues.Disabled];
            List<string> nodeNames = new List<string>();
            foreach (var item in s_modeNames.Values)
                nodeNames.AddRange(item);
            foreach (var item in s_profileNames.Values)
            {
                // VCA nodes are skipped so that enabling can't clear the disabled state that
                // VCADisabled set.
                if (VCADisabled && item == s_profileNames[Profile.VCA])
                    continue;
                nodeNames.Add(item);
            }
            foreach (XmlElement node in GetNodes(nodeNames))
            {
                if (m_enabled)
                {
                    if (node.HasAttribute(s_attr[EventAttributes.Mode])
                        && node.GetAttribute(s_attr[EventAttributes.Mode]) == s_attrValues[AttributeValues.Disabled])
                        node.RemoveAttribute(s_attr[EventAttributes.Mode]);
                }
                else
                    node.SetAttribute(s_attr[EventAttributes.Mode], s_attrValues[AttributeValues.Disabled]);
            }

        }

        public override string ToString()
        {
            return m_xmlFragment.OuterXml;
        }

        /// <summary>
        /// The text child is the name whose key equals value. With no match the element stays
        /// empty, and unique dictionary keys allow at most one text node.
        /// </summary>
        private XmlElement CreateProfile(Profile profile, byte value)
        {
            var node = s_doc.CreateElement(s_profileNames[profile]);
            if (profile == Profile.VCA && VCADisabled)
                node.SetAttribute(s_attr[EventAttributes.Mode], s_attrValues[AttributeValues.Disabled]);
            int val = Convert.ToInt32(value);
            foreach (var option in m_profiles[profile])
                if (val == option.Key)
                    node.AppendChild(s_doc.CreateTextNode(option.Value));
            return node;
        }

        /// <summary>
        /// Overload chain: this adds scene to the recording/VCA form, which adds both profiles to
        /// the attribute-only form, which starts from the bare entry element.
        /// </summary>
        private XmlElement CreateTimeSpan(TimeSpan from, TimeSpan to, string[] days,
            Mode mode, byte recording, byte vca, byte scene)
        {
            var result = CreateTimeSpan(from, to, days, mode, recording, vca);
            result.AppendChild(CreateProfile(Profile.Scene, scene));
            return result;
        }
        private XmlElement CreateTimeSpan(TimeSpan from, TimeSpan to, string[] days,
            Mode mode, byte recording, byte vca)
        {

            var result = CreateTimeSpan(from, to, days, mode, false);
            result.AppendChild(CreateProfile(Profile.Recording, recording));
            result.AppendChild(CreateProfile(Profile.VCA, vca));
            return result;
        }
        private XmlElement CreateTimeSpan(Mode mode)
        {
            return s_doc.CreateElement(s_modeNames[mode][1]);
        }
        private XmlElement CreateTimeSpan(TimeSpan from, TimeSpan to, string[] days,
            Mode mode,
            bool isMultiple = false
            )
        {
            var node = CreateTimeSpan(mode);
            // The day component of from is dropped, so only start times under one day are
            // represented.
            node.SetAttribute(s_attr[EventAttributes.StartTime], string.Format(s_attrValues[AttributeValues.TimeFormat],
                from.Hours, from.Minutes));
            // Whole days are folded into hours so that a span ending at midnight stays after its
            // start: a TimeSpan of one day gives 1*24+0 = 24, written "24:00" instead of "00:00".
            node.SetAttribute(s_attr[EventAttributes.EndTime], string.Format(s_attrValues[AttributeValues.TimeFormat],
                (int)to.TotalDays * 24 + to.Hours, to.Minutes));
            // Days are written space-separated, in the order given.
            node.SetAttribute(s_attr[EventAttributes.Days], string.Join(" ", days));
            if (isMultiple)
                node.SetAttribute(s_attr[EventAttributes.Multiple], s_attrValues[AttributeValues.True]);
            return node;
        }
        /// <summary>
        /// Runs a descendant XPath per name over the whole fragment, so results are grouped by name
        /// in the order given and include nodes from both sections.
        /// </summary>
        private IEnumerable<XmlElement> GetNodes(IEnumerable<string> names)
        {
            var result = new List<XmlElement>();
            foreach (var name in names)
                result.AddRange(m_xmlFragment.SelectNodes(string.Format(".//{0}", name)).Cast<XmlElement>().Where(node => node != null));
            return result;
        }
        /// <summary>
        /// Merges all cameras' weekly schedules slot by slot. A slot keeps its profile hash when
        /// every accepted camera agrees and becomes -1 when any differ; -1 is a free marker because
        /// ProfileSet hashes lie in 0..0xFFFF.
        /// </summary>
        public bool SetSchedulerValuesWeekdays(SharedSettingsRS settings)
        {
            var ret = true;
            // Expected length of each weekly array, BytesCount*2*7 slots; every per-slot array
            // below uses this length.
            var recByDayBytes = HDRecordScheduleItem.BytesCount * 2 * 7;
            int[] profilesByDay = new int[recByDayBytes];
            bool firstColumn = true;
            foreach (Camera cam in settings.Target.Cameras)
            {
                bool isDome = false;
                var cams = new[] { settings.WeekRec(cam), settings.WeekVCA(cam, out isDome), settings.WeekScene(cam) };
                if (isDome || m_sharedSettingsRS.IsDome)
                    VCADisabled = true;
                // A camera is rejected, making the result false, unless all three arrays exist and
                // share exactly the expected length. Rejected cameras don't affect profilesByDay.
                if (!cams.All(sc => sc != null)
                    || cams.Select(sc => sc.Length).Distinct().Count() != 1
                    || cams.Select(sc => sc.Length).First() != recByDayBytes)
                {
                    ret = false;
                }
                else
                {
                    for (int i = 0; i < recByDayBytes; i++)
                    {
                        var profile = new ProfileSet(cams[0][i], cams[1][i], cams[2][i]);
                        var hash = profile.GetHashCode();
                        if (!m_usedProfiles.ContainsKey(hash))
                            m_usedProfiles.Add(hash, profile);
                        // firstColumn stays true until the first accepted camera, so that camera
                        // seeds the slots and later cameras only compare against it.
                        if (firstColumn)
                        {
                            profilesByDay[i] = hash;
                        }
                        else
                        {
                            if (profilesByDay[i] != hash)
                                profilesByDay[i] = -1;
                        }
                    }
                    firstColumn = false;
                }
            }
            var times = SceneModeSchedule.DaysAsTokenForProfiles(profilesByDay);
            foreach (var item in times)
            {
                // Mixed slots become entries marked multiple="true" with no profile children.
                if (item.Key.Value == -1)
                    m_weekdays.AppendChild(CreateTimeSpan(item.Key.StartSpan, item.Key.EndSpan,
                        item.Value, Mode.Weekdays, true));
                else if (m_usedProfiles.ContainsKey(item.Key.Value))
                {
                    // Reached only for registered hashes. Unregistered ones, such as the zeros
                    // left when no camera was accepted, produce no entry.
                    var profile = m_usedProfiles[item.Key.Value];
                    m_weekdays.AppendChild(CreateTimeSpan(item.Key.StartSpan, item.Key.EndSpan,
                        item.Value,
                        Mode.Weekdays,
                        profile.Recording, profile.VCA, profile.Scene));
                }
            }
            m_weekdays.AppendChild(CreateTimeSpan(Mode.Weekdays));
            return ret;
        }
    }

    /// <summary>
    /// Holds one slot's recording, VCA and scene profile numbers. Equality compares all three, and
    /// the two-argument constructor leaves Scene at 0.
    /// </summary>
    class ProfileSet
    {
        public byte Recording;
        public byte VCA;
        public byte Scene;
        public ProfileSet(byte recording, byte vca, byte scene)
            : this(recording, vca)
        {
            this.Scene = scene;
        }
        public ProfileSet(byte recording, byte vca)
        {
            this.Recording = recording;
            this.VCA = vca;
        }

        public override bool Equals(object obj)
        {
            var other = obj as ProfileSet;
            if (other == null || other.Recording != Recording
                || other.VCA != VCA || other.Scene != Scene)
                return false;
            return true;
        }
        /// <summary>
        /// Packs VCA into bits 8-15, the low four bits of Recording into bits 4-7 and the low four
        /// bits of Scene into bits 0-3. For example, Recording 2, VCA 1, Scene 3 gives 256+32+3 =
        /// 291. Only those bits enter, so the value is never negative.
        /// </summary>
        public override int GetHashCode()
        {
            return (((VCA & 0xff) << 8) | ((Recording & 0x0f) << 4)
                | (Scene & 0x0f));
        }
    }

}
