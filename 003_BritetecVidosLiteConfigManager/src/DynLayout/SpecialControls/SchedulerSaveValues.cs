namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using Britetec.RcpPlus;
    using Britetec.VidosLite.ConfigManager.BiComTools;
    using Britetec.VidosLite.ConfigManager.Controls;
    using Britetec.VidosLite.ConfigManager.Resources.Devices;
    using Britetec.VidosLite.ConfigManager.RcppTools;
    using Britetec.VidosLite.ConfigManager.Utility;
    public class SchedulerSaveValues
    {
        /// <summary>
        /// Gets Recording Profile out of the combined profile.
        /// </summary>
        /// <param name="profile">combined profile.</param>
        /// <returns>The recording profile.</returns>
        private static byte GetRecordingProfile(int profile)
        {
            // Negative values are treated as 0 so the shifts never carry sign bits into the
            // result.
            if (profile < 0)
            {
                profile = 0;
            }

            // Recording profile sits in bits 4 to 7 of the combined value, e.g. 0x1A3 gives 0xA.
            return (byte)((profile >> 4) & 0b1111);
        }

        /// <summary>
        /// Gets Video Content Analysis Profile out of the combined profile.
        /// </summary>
        /// <param name="profile">combined profile.</param>
        /// <returns>The VCA profile from the combined profile.</returns>
        public static byte GetVCAProfile(int profile)
        {
            if (profile < 0)
            {
                profile = 0;
            }

            // Analytics profile sits in bits 8 to 15, e.g. 0x1A3 gives 0x01.
            return (byte)((profile >> 8) & 0b11111111);
        }

        /// <summary>
        /// Gets Scene Mode Profile out of the combined profile.
        /// </summary>
        /// <param name="profile">combined profile.</param>
        /// <returns>The scene mode profile.</returns>
        public static byte GetSceneProfile(int profile)
        {
            if (profile < 0)
            {
                profile = 0;
            }

            // Scene mode profile sits in the lowest four bits, e.g. 0x1A3 gives 0x3.
            return (byte)(profile & 0b1111);
        }

        /// <summary>
        /// Sets a HD Record Schedule after a DayTimeUnits array under consideration of multiple values.
        /// </summary>
        /// <param name="schedule">The Schedule to set.</param>
        /// <param name="dayTimeUnits">The day time units from the UI.</param>
        /// <param name="extractor">The extractor for the proper profile type.</param>
        public static void SetScheduleWeekDays(HDRecordSchedule schedule, DayTimeUnits[] dayTimeUnits, Func<int, byte> extractor = null)
        {
            // A length mismatch between device and UI days leaves the whole schedule untouched
            // rather than writing a partial week.
            if (schedule.Schedule.Length != dayTimeUnits.Length)
            {
                return;
            }

            for (int dayIndex = 0; dayIndex < schedule.Schedule.Length; dayIndex++)
            {
                // The UI order of days differs from the device order, so DayMapRcpp translates the
                // UI index to the device slot.
                HDRecordScheduleItem rcppDay = schedule.Schedule[HDRecordSchedule.DayMapRcpp[dayIndex]];
                DayTimeUnits uiDay = dayTimeUnits[dayIndex];
                // Days with a different number of time slots are skipped so SetFromDay never reads
                // or writes past either array.
                if (rcppDay == null || uiDay == null || rcppDay.Count != uiDay.Count)
                {
                    continue;
                }

                rcppDay.SetFromDay(uiDay, extractor);
            }
        }

        /// <summary>
        /// Save Work Days for scene mode.
        /// </summary>
        /// <param name="ctrl">The calling control.</param>
        /// <param name="sharedSettings">The Shared settings including Target Devices.</param>
        /// <param name="dayTimeUnits">The UI day time units.</param>
        public static void SaveWorkDaysSceneMode(IDynControl ctrl, SharedSettingsRS sharedSettings, DayTimeUnits[] dayTimeUnits)
        {
            foreach (IDevice device in sharedSettings.Target.Devices)
            {
                // Devices with no stored scene schedule fall back to this empty one; a stored
                // schedule replaces it only when one is found.
                SceneModeSchedule schedule = new SceneModeSchedule(string.Empty, 0);
                if (sharedSettings.SceneModeSchedule.TryGetValue(device, out SceneModeSchedule storedSchedule))
                {
                    schedule = storedSchedule;
                }
                // Captured before the update so changes can be detected; UsedModes and the script
                // are read again after SetScheduleWeekDays.
                List<byte> originalSceneModes = schedule.UsedModes;
                string originalScript = schedule.OrginalEventScript;
                SetScheduleWeekDays(schedule, dayTimeUnits, GetSceneProfile);
                string newScript = schedule.EventScript;
                List<byte> newSceneModes = schedule.UsedModes;
                // Only a changed script is sent, and only while it is shorter than 6054
                // characters; longer scripts are not written at all.
                if (newScript != originalScript && newScript.Length < 6054)
                {
                    byte[] scriptCompressed = MSCompression.Compress(ConvertArray.FromString(newScript, false));
                    sharedSettings.SetValueForwarder(ctrl, device, RcpPlusDefines.OpCode_EventScript_set, 0, scriptCompressed);
                }

                // The active scene mode is only written when exactly one mode is used; with
                // several, the event script drives switching.
                if (newSceneModes.Count == 1)
                {
                    // originalSceneModes[0] is only read when both lists have count 1, so an empty
                    // original list is caught by the count comparison first.
                    if (originalSceneModes.Count != newSceneModes.Count || originalSceneModes[0] != newSceneModes[0])
                    {
                        device.WriteBiComValue(BiComValue.SetOperation("bicom:0004020001us", 2), newSceneModes[0], new ValueOptions());
                    }
                }
            }
        }

        /// <summary>
        /// Save work days.
        /// </summary>
        /// <param name="ctrl">The calling control.</param>
        /// <param name="sharedSettings">The Shared settings including Target Devices.</param>
        /// <param name="dayTimeUnits">The UI day time units.</param>
        /// <param name="vcaDisabled">If VCA profiles are disabled or not.</param>
        /// <param name="vcaProfiles">The VCA profiles.</param>
        public static void SaveWorkDays(IDynControl ctrl, SharedSettingsRS sharedSettings, DayTimeUnits[] dayTimeUnits, bool vcaDisabled, Func<Camera, List<byte>> vcaProfiles)
        {
            // Scene mode schedules are saved only when all selected devices agree on the scene
            // mode count.
            if (sharedSettings.IsSceneModeSupported && !sharedSettings.SceneModesCount.MultipleValue)
            {
                SaveWorkDaysSceneMode(ctrl, sharedSettings, dayTimeUnits);
            }

            foreach (IDevice device in sharedSettings.Target.Devices.Where(d => d.HDRecordSchedule != null))
            {
                // Schedule indices are 1-based and run up to ScheduleCount inclusive.
                for (ushort scheduleIndex = 1; scheduleIndex <= sharedSettings.ScheduleCount(device); scheduleIndex++)
                {
                    // A missing schedule index starts from an empty schedule, so a full new value
                    // is compared against and sent.
                    HDRecordSchedule hdRecordSchedule = new HDRecordSchedule(null);
                    if (device.HDRecordSchedule.ContainsKey(scheduleIndex))
                    {
                        hdRecordSchedule = (HDRecordSchedule)device.HDRecordSchedule[scheduleIndex];
                    }

                    byte[] originalWorkdays = hdRecordSchedule.Get();
                    SetScheduleWeekDays(hdRecordSchedule, dayTimeUnits, GetRecordingProfile);
                    byte[] newWorkdays = hdRecordSchedule.Get();
                    // Unchanged schedules are not written, avoiding needless device traffic.
                    if (!originalWorkdays.SequenceEqual(newWorkdays))
                    {
                        sharedSettings.SetValueForwarder(ctrl, device, RcpPlusDefines.OpCode_Cire_HdRecordSchedule_set, scheduleIndex, newWorkdays);
                        // This device family keeps a second copy of the recording schedule that
                        // must receive the same bytes.
                        if (sharedSettings.IsVipXFamilyV400)
                        {
                            sharedSettings.SetValueForwarder(ctrl, device, RcpPlusDefines.OpCode_AISenseHdRecordSchedule_set, scheduleIndex, newWorkdays);
                        }
                    }
                }

                if (!vcaDisabled)
                {
                    RcpPlusValue rcpPlusValue = device.GetDeviceValue(RcpPlusValue.GetRcppTagCode(RcpPlusDefines.OpCode_VideoContentAnalysis2HdRecordSchedule_get));
                    foreach (var lineDev in device.Camera)
                    {
                        // Virtual lines have no analytics schedule of their own and are skipped.
                        if (lineDev.Value is not Camera camera || camera.VirtualLine)
                        {
                            continue;
                        }

                        ushort encoderLine = Convert.ToUInt16(camera.ID);
                        // A null byte array from a missing device value yields a fresh schedule
                        // for this line.
                        HDRecordSchedule lineSchedule = new HDRecordSchedule(rcpPlusValue?.GetByteArray(encoderLine));
                        byte[] originalLineSchedule = lineSchedule.Get();
                        SetScheduleWeekDays(lineSchedule, dayTimeUnits, GetVCAProfile);
                        byte[] newVCASchedule = lineSchedule.Get();
                        // Distinct is evaluated lazily; Count and First each re-run vcaProfiles
                        // for the camera.
                        IEnumerable<byte> vcaModes = vcaProfiles(camera).Distinct();

                        // Check if in all Scheduler entries the same VCA profile is selected.
                        byte viprocMode = vcaModes.Count() == 1 ? vcaModes.First() : (byte)254;
                        byte currentViprocMode = 0;
                        // A camera missing from the map compares as mode 0, so any nonzero mode is
                        // written.
                        sharedSettings.ViprocModeByVideoLine.TryGetValue(camera, out currentViprocMode);
                        if (currentViprocMode != viprocMode)
                        {
                            device.WriteDeviceValue(RcpPlusDefines.OpCode_ViprocModePerVideoLine_set, encoderLine, viprocMode, new ValueOptions(ctrl));
                        }

                        // If VCA line in scheduler but VCA profile switched to "Off", set schedule to Off.
                        if (vcaModes.Count() == 1)
                        {
                            // Only one distinct analytics profile is in use, so the line runs in
                            // that fixed mode and its schedule is cleared to all zeros (seven days
                            // of item bytes). This overrides whatever SetScheduleWeekDays produced
                            // above.
                            newVCASchedule = Enumerable.Repeat((byte)0, Britetec.VidosLite.ConfigManager.RcppTools.HDRecordScheduleItem.BytesCount * 7).ToArray();
                        }

                        if (!originalLineSchedule.SequenceEqual(newVCASchedule))
                        {
                            sharedSettings.SetValueForwarder(ctrl, device, RcpPlusDefines.OpCode_VideoContentAnalysis2HdRecordSchedule_set, encoderLine, newVCASchedule);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates a HD Record Holiday Collection time once with the currently selected holidays, another time (without using Save) with the selected VCA holidays times.
        /// </summary>
        /// <param name="holidays">The currect HD Record Holidays collection.</param>
        /// <param name="dayTimeUnits">The UI selected day time units.</param>
        /// <param name="cam">The calling camera.</param>
        /// <param name="getDefultHoliday">The function for getting the default profile.</param>
        /// <param name="extractor">The function for extracting the profile select in UI.</param>
        public static void UpdateHolidays(HDRecordHolidays holidays, DayTimeUnits[] dayTimeUnits, Camera cam, Func<Camera, int, byte[]> getDefultHoliday, Func<int, byte> extractor)
        {
            List<HDRecordHoliday> updatedHolidays = new List<HDRecordHoliday>();
            // Each UI unit describes one holiday period; its check state decides keep, replace or
            // drop.
            foreach (Britetec.VidosLite.ConfigManager.Controls.DayTimeUnits unit in dayTimeUnits)
            {
                HDRecordHoliday newHoliday = unit.HolidaysPeriod.GetHDRecordHoliday();
                // Matches an existing holiday by time range; null when none matches.
                HDRecordHoliday correspondingHoliday = holidays.HolidaySchedule.Where(hd => hd.TimeRangeEquals(newHoliday)).DefaultIfEmpty(null).First();
                // Defaults come from the supplied function unless a matching holiday already
                // exists, in which case its stored profiles are kept for slots with mixed values.
                byte[] defaultProfiles = getDefultHoliday(cam, 6);
                if (correspondingHoliday != null)
                {
                    defaultProfiles = correspondingHoliday.HDRecordScheduleItem.GetOneByteRepresentation();
                }

                if (unit.State == CheckState.Checked)
                {
                    for (int timeUnit = 0; timeUnit < unit.Count; timeUnit++)
                    {
                        // Slots showing multiple values keep the prior or default profile instead
                        // of taking a UI colour.
                        if (unit.IsMultiple(timeUnit))
                        {
                            newHoliday.HDRecordScheduleItem.SetEntry(timeUnit, defaultProfiles[timeUnit]);
                        }
                        else
                        {
                            newHoliday.HDRecordScheduleItem.SetEntry(timeUnit, extractor(unit.UnitColorId[timeUnit]));
                        }
                    }

                    updatedHolidays.Add(newHoliday);
                }
                else if (unit.State == CheckState.Indeterminate && correspondingHoliday != null)
                {
                    updatedHolidays.Add(correspondingHoliday);
                }

                // If unchecked nothing to do, no holidays for time Unit.
            }

            // Replaces the whole holiday list, so unchecked and unmatched periods are dropped.
            holidays.Set(updatedHolidays);
        }

        /// <summary>
        /// Save VCA and recording holidays.
        /// </summary>
        /// <param name="ctrl">The calling control.</param>
        /// <param name="sharedSettings">The shared settings.</param>
        /// <param name="dayTimeUnits">The ui settings.</param>
        /// <param name="vcaDisabled">If VCA profiles are disabled or not.</param>
        /// <param name="vcaProfiles">The VCA profiles.</param>
        /// <param name="VCAByDay">The function for extracting a default profile for each VCA holiday.</param>
        /// <param name="RecByDay">The function for extracting a default profile for each Recording holiday.</param>
        public static void SaveHolidays(IDynControl ctrl, SharedSettingsRS sharedSettings, DayTimeUnits[] dayTimeUnits, bool vcaDisabled, Func<Camera, List<byte>> vcaProfiles, Func<Camera, int, byte[]> VCAByDay, Func<Camera, int, byte[]> RecByDay)
        {
            foreach (Camera cam in sharedSettings.Target.Cameras)
            {
                if (cam.VirtualLine)
                {
                    continue;
                }

                ushort camID = Convert.ToUInt16(cam.ID);
                RcpPlusValue rcpHDRecordHolidays = cam.Device.GetDeviceValue(RcpPlusValue.GetRcppTagCode(RcpPlusDefines.OpCode_VideoContentAnalysis2HdRecordHolidays_get));
                HDRecordHolidays lineHolidays = new HDRecordHolidays();
                // Without a stored analytics holiday value the line starts from an empty
                // collection.
                byte[] holidayBytes = rcpHDRecordHolidays != null ? rcpHDRecordHolidays.GetByteArray(camID) : null;
                if (holidayBytes != null)
                {
                    lineHolidays = new HDRecordHolidays(holidayBytes);
                }

                if (!vcaDisabled)
                {
                    UpdateHolidays(lineHolidays, dayTimeUnits, cam, VCAByDay, GetVCAProfile);

                    // Check if in all Scheduler entries the same VCA profile is selected.
                    IEnumerable<byte> vcaModes = vcaProfiles(cam).Distinct();
                    // Mirrors the weekly path: one distinct profile gives that profile as the
                    // mode, otherwise 254.
                    byte viprocMode = vcaModes.Count() == 1 ? vcaModes.First() : (byte)254;
                    byte currentViprocMode = 0;
                    sharedSettings.ViprocModeByVideoLine.TryGetValue(cam, out currentViprocMode);
                    if (currentViprocMode != viprocMode)
                    {
                        cam.Device.WriteDeviceValue(RcpPlusDefines.OpCode_ViprocModePerVideoLine_set, camID, viprocMode, new ValueOptions(ctrl));
                    }

                    byte[] updatedValues = lineHolidays.Get();

                    // If VCA line in scheduler but VCA profile switched to "Off", set schedule to Off.
                    if (vcaModes.Count() == 1)
                    {
                        // Same rule as the weekly schedule: a single distinct analytics profile
                        // means the holiday list is sent empty, discarding the UpdateHolidays
                        // result.
                        updatedValues = new HDRecordHolidays().Get();
                    }

                    sharedSettings.SetValueForwarder(ctrl, cam.Device, RcpPlusDefines.OpCode_VideoContentAnalysis2HdRecordHolidays_set, camID, updatedValues);
                }
                else
                {
                    // Remove the strict timeunit holidays.
                    List<HDRecordHoliday> toRemove = new List<HDRecordHoliday>();
                    // With analytics disabled only unchecked periods are removed; checked ones are
                    // not edited on this path.
                    foreach (DayTimeUnits dtu in dayTimeUnits.Where(dtu => dtu.State == CheckState.Unchecked))
                    {
                        toRemove.AddRange(lineHolidays.HolidaySchedule.Where(holiday => holiday.TimeRangeEquals(dtu.HolidaysPeriod)));
                    }

                    lineHolidays.Set(lineHolidays.HolidaySchedule.Where(holiday => !toRemove.Contains(holiday)).ToList());
                    sharedSettings.SetValueForwarder(ctrl, cam.Device, RcpPlusDefines.OpCode_VideoContentAnalysis2HdRecordHolidays_set, camID, lineHolidays.Get());
                }

                // Recording holidays are always rewritten for each real line, whether analytics is
                // enabled or not.
                HDRecordHolidays lineRecHolidays = new HDRecordHolidays();
                if (cam.Device.HDRecordHolidays[camID] != null)
                {
                    lineRecHolidays = (HDRecordHolidays)cam.Device.HDRecordHolidays[camID];
                }

                UpdateHolidays(lineRecHolidays, dayTimeUnits, cam, RecByDay, GetRecordingProfile);
                sharedSettings.SetValueForwarder(ctrl, cam.Device, RcpPlusDefines.OpCode_HdRecordHolidays_set, camID, lineRecHolidays.Get());
            }
        }
    }
}
