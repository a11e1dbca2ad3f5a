/*
 * A schedule editor tab that works in one of two modes fixed at construction: a seven-day weekday
 * sheet or a holiday sheet of up to 25 days. SetValues stores the shared settings and fills the
 * profile name maps. It then loads each camera's recording, VCA and scene-mode schedules into
 * m_weekTimeEdit, where every cell holds an int packed by GetIndex. Holidays come from the device
 * settings, from a month-calendar pick (AddDay) or from an iCalendar import that snaps events to
 * 15-minute slots and groups them into whole days. Save and IsValidData read the cells back as
 * DayTimeUnits and pass them to SchedulerSaveValues. SetValues must run before AddDay, Save or the
 * default routines, and bulk edits run inside DoLayoutAction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Provides GUI for Recording Schedulers.
    /// </summary>
    public class TabPageRecScheduler : ScheduleControlBase<MultiProfile>
    {
        /// <summary>Recording profiles of the default schedule.</summary>
        private enum SpecialDay : byte
        {
            /// <summary>
            /// DefaultWeekdays fills its day slots with these byte values and passes them to
            /// GetIndex as recording profile numbers.
            /// </summary>
            WorkDay = 0,
            AlarmDay = 1,
            WeekEnd = 2
        }

        /// <summary>
        /// Start or stop updating of this control
        /// </summary>
        /// <param name="hWnd">handle of control</param>
        /// <param name="wMsg">constant for start/stop updating</param>
        /// <param name="wParam">depends on constant</param>
        /// <param name="lParam">depends on constant</param>
        /// <returns>depends on constant</returns>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(IntPtr hWnd, int wMsg, bool wParam, int lParam);

        /// <summary>
        /// Standard Win32 message id that turns a window's redrawing on or off when passed to
        /// SendMessage as wMsg.
        /// </summary>
        private const int WM_SETREDRAW = 11;
        /// <summary>
        /// Set by SetValues and null until then. OnButton3Click returns early while it is null, but
        /// AddDay and Save read it without a check.
        /// </summary>
        private SharedSettingsRS m_sharedSettigns = null;

        /// <summary>
        /// Callbacks set from outside the class that return VCA profile numbers per camera.
        /// VcaProfiles joins both lists, holiday list first, and skips any callback that is null.
        /// </summary>
        internal Func<Camera, List<byte>> GetVCAProfilesWeekday = null;
        internal Func<Camera, List<byte>> GetVCAProfilesHolidays = null;

        /// <summary>
        /// Written only through the ReadOnly setter. CheckButtons reads it to disable Reset and
        /// Import.
        /// </summary>
        private bool m_readOnly;

        /// <summary>
        /// Adds holidays to profile editor.
        /// </summary>
        /// <returns>True if the operation succeeded.</returns>
        private bool SetValuesHolidays()
        {
            // Stays true unless GetHolidaysPeriods fails for some camera. A failure skips only
            // that camera, and the loop goes on with the rest.
            var ok = true;
            // GetHolidaysPeriods adds a message here for each problem it repaired. A non-empty
            // list marks the value as changed and shows the messages in an information dialog.
            var problemList = new StringCollection();

            // A camera counts when its device has no virtual-line configuration or that
            // configuration says the camera is not a virtual line. The same total goes to
            // m_weekTimeEdit.Set for every camera.
            var numberOfEntries = m_sharedSettigns.Target.Cameras
                .Where(camera => camera.Device.ConfVirtualLines == null || camera.Device.ConfVirtualLines.IsVirtualLine(camera.ID) == false)
                .Count();


            // The VCA column is turned off when the device lacks VCA support or is a dome, the
            // same rule SetValuesWeekDays applies.
            m_profilesList.VcaDisabled = !m_sharedSettigns.IsVCASupported || m_sharedSettigns.IsDome;
            m_profilesList.SceneModeDisabled = m_sharedSettigns.SceneModesCount.MultipleValue;

            DoLayoutAction(() =>
            {
                foreach (Camera camera in m_sharedSettigns.Target.Cameras)
                {
                    // Cameras flagged as virtual lines get no holiday entries.
                    if (camera.VirtualLine) continue;

                    //incontinence schedulers
                    Func<bool> withConfirm = () =>
                    {
                        var msg = string.Format(tr("Incontinent schedulers for device {0}. \r\nFix by using Recording Scheduler?"), camera.Device.URL.ID);
                        var result = TopMostMessageBox.Show(msg, tr(@"Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                        return result == DialogResult.Yes;
                    };

                    // Registers a generated name for an unknown recording profile, then asks for
                    // the profile control of this recording/VCA pair with scene 0 so its group
                    // exists before the week editor shows colours for it.
                    Action<byte, byte> setProfile = (rec, vca) =>
                    {
                        if (!m_profilesList.RecordingProfileNames.ContainsKey(rec))
                            m_profilesList.UpdateRecordingValueMap(rec, RecordingProfiles3.GetProfileName(rec, false));
                        m_profilesList.GetProfileControl(rec, vca, 0, true); //this is used to force creation of group
                    };

                    // Receives the periods produced by GetHolidaysPeriods; the initial empty list
                    // is replaced through the out parameter.
                    var errors = new List<HolidaysPeriod>();

                    // Day index 6 (Sunday, as DayOfWeekToInt maps it) supplies the default holiday
                    // profiles. RecByDay prefers a profile named "Weekend" for that index.
                    if (!m_sharedSettigns.GetHolidaysPeriods(camera, RecByDay(camera, 6), VCAByDay(camera, 6),
                        withConfirm, setProfile, out errors, problemList))
                    {
                        ok = false;
                        continue;
                    }

                    // Hands this camera's periods to the week editor with GetColor as the colour
                    // lookup for each cell value.
                    m_weekTimeEdit.Set(errors, new Func<int, Color>(m_profilesList.GetColor), numberOfEntries);
                }

                // Refreshes the list once, after every camera has been processed.
                m_profilesList.UpdateGUI();
            });

            if (problemList.Count > 0)
            {
                // Repairs were made to the loaded data, so the tab is flagged as changed and the
                // repaired configuration will be offered for saving.
                OnValueChanged();
                var dlgMsg = new MsgListDialog(tr("Following problems have been resolved during creation of recording scheduler:\r\n"), string.Empty,
                    problemList, tr("Information"), MessageBoxButtons.OK);

                dlgMsg.Show();
            }

            return ok;
        }

        /// <summary>
        /// Clears all holidays.
        /// </summary>
        protected void DefaultHolidays()
        {
            // Empties the profile cache, unchecks every holiday day and clears the profile list,
            // leaving an empty holiday sheet.
            m_profilesList.ClearCache();
            m_weekTimeEdit.UncheckAll();
            m_profilesList.Clear();
        }

        internal bool ReadOnly
        {
            set
            {
                m_readOnly = value;

                // Refreshes the editor only when it switches to read-only; switching back just
                // re-enables it below.
                if (value)
                    m_weekTimeEdit.Refresh();

                // Both the list and the editor accept input only while not read-only. CheckButtons
                // then updates the Reset and Import buttons to match.
                m_profilesList.Enabled = m_weekTimeEdit.Enabled = !value;
                CheckButtons();
            }
        }

        /// <summary>
        /// Takes intervals from imported events and tries to convert them to whole days.
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="e">Event arguments.</param>
        protected void ImportHolidays(object sender, EventArgs e)
        {
            // The dialog receives the number of days already defined.
            var importDialog = new CalImportForm(m_weekTimeEdit.DaysCount);
            var dlgResult = importDialog.ShowDialog();

            // Cancelling leaves the editor untouched.
            if (dlgResult != DialogResult.OK) return;


            // Groups events by the hash of their adjusted period. Entries that share a key are
            // merged into one day later by Combine.
            var periods = new Dictionary<int, iCalImportHolidayPeriods>();
            foreach (var period in importDialog.Holidays)
            {
                //round to 15 minutes
                period.StartDate -= TimeSpan.FromMinutes(period.StartDate.TimeOfDay.TotalMinutes % 15.0);
                // The start was rounded down just above, for example 10:07 to 10:00. The duration
                // is rounded up: 50 minutes leaves d = 5, and 10 minutes are added for 60.
                var d = period.Duration.TotalMinutes % 15.0;
                if (d != 0.0)
                    period.Duration += TimeSpan.FromMinutes(15.0 - d);

                var hash = period.GetHashCode();
                // A plain all-day event starting at midnight is kept as it is.
                if (period.Duration.TotalDays == 1.0 && period.StartDate.TimeOfDay == TimeSpan.Zero)
                {
                    if (!periods.ContainsKey(hash))
                        periods.Add(hash, new iCalImportHolidayPeriods(period));
                    else
                        periods[hash].Periods.Add(period); 
                    
                    continue;
                }

                // A 24-hour event that starts during the day touches two calendar days. It is
                // widened to cover both: 18:00 for 24 h becomes 00:00 for 48 h.
                if (period.Duration.TotalDays == 1.0 && period.StartDate.TimeOfDay != TimeSpan.Zero)
                {
                    period.StartDate -= period.StartDate.TimeOfDay;
                    period.Duration = TimeSpan.FromDays(2);
                    hash = period.GetHashCode();

                    if (!periods.ContainsKey(hash))
                        periods.Add(hash, new iCalImportHolidayPeriods(period));
                    else
                        periods[hash].Periods.Add(period);

                    continue;
                }
                // A part-day event keeps its own times but is keyed by its day's midnight, so
                // several events on one date share an entry. A zero-length event stays at zero
                // after rounding, matches no case and is dropped.
                if (period.Duration.TotalDays < 1.0 && period.Duration.TotalMinutes >= 15.0)
                {
                    var ps = period.StartDate - period.StartDate.TimeOfDay;
                    hash = HolidaysPeriod.GetHashCode(ps);

                    if (!periods.ContainsKey(hash))
                        periods.Add(hash, new iCalImportHolidayPeriods(ps, period));
                    else
                        periods[hash].Periods.Add(period);

                    continue;
                }
                // Extends a multi-day event to whole days at both ends. For example, a start on
                // day 1 at 10:00 with 30 h becomes a start at 00:00. The end time of day is 16:00,
                // so extraTimeEnd is 8 h, and the duration becomes 30 + 8 + 10 = 48 h. An end at
                // midnight (the exclusive end of all-day events) already ends a whole day.
                if (period.Duration.TotalDays > 1.0)
                {
                    var extraTimeStart = period.StartDate.TimeOfDay;
                    period.StartDate -= extraTimeStart;

                    // The end is measured from the original start, because StartDate has already
                    // been moved back to midnight.
                    var endTime = (period.StartDate + period.Duration + extraTimeStart).TimeOfDay;
                    var extraTimeEnd = endTime == TimeSpan.Zero ? TimeSpan.Zero : TimeSpan.FromDays(1.0) - endTime;
                    period.Duration += extraTimeEnd + extraTimeStart;

                    hash = period.GetHashCode();

                    if (!periods.ContainsKey(hash))
                        periods.Add(hash, new iCalImportHolidayPeriods(period));
                    else
                        periods[hash].Periods.Add(period);
                }
            }

            //create whole days
            DoLayoutAction(() =>
            {
                // Each group becomes at most one holiday day in the editor.
                foreach (var period in periods)
                {
                    // Stops at 25 days, the same limit CheckButtons and the addRequested handler
                    // enforce.
                    if (m_weekTimeEdit.DaysCount >= 25) break;

                    // Merges the group into one period that starts at the group's day and covers
                    // whole days.
                    var p = period.Value.Combine();
                    var descrp = DateTimeTools.ToStringDMY(p.StartDate, p.StartDate + p.Duration - TimeSpan.FromSeconds(1)); // names the last day, as a calendar pick does

                    // When AddDay returns null, no day is added and this group is skipped.
                    var day = m_weekTimeEdit.AddDay(p.GetHashCode(), descrp, p);
                    if (day != null)
                    {
                        day.Changed = true;
                        // A new day takes the profile currently selected in the list.
                        day.CurrentUnitValue = m_profilesList.SelectedItem;

                        foreach (Camera camera in m_sharedSettigns.Target.Cameras)
                        {
                            // The holiday default profiles for day index 6 are the starting point.
                            var recordingProfiles = RecByDay(camera, 6);
                            var vcaProfiles = VCAByDay(camera, 6);

                            // A one-day result assembled from part-day events, or from several
                            // entries, uses that date's normal weekday schedule. Only the event
                            // slots are overwritten with holiday profiles. A single plain all-day
                            // event keeps holiday profiles in every slot.
                            if (p.Duration.TotalDays == 1.0 && (period.Value.Periods.Count != 1 || period.Value.Periods[0].Duration != TimeSpan.FromDays(1.0)))
                            {
                                var recordingProfilesDay = RecByDay(camera, DayOfWeekToInt(p.StartDate.DayOfWeek));
                                var vcaProfilesDay = VCAByDay(camera, DayOfWeekToInt(p.StartDate.DayOfWeek));

                                foreach (var pp in period.Value.Periods)
                                {
                                    // Slots are 15-minute units. A 10:30 start gives slot 42, and
                                    // 90 minutes gives 6 slots. BlockCopy counts bytes, which
                                    // match slots here because the arrays hold one byte per slot.
                                    int start = Convert.ToInt32(pp.StartDate.TimeOfDay.TotalMinutes / 15.0);
                                    int duration = Convert.ToInt32(pp.Duration.TotalMinutes / 15.0);

                                    Buffer.BlockCopy(recordingProfiles, start, recordingProfilesDay, start, duration);
                                    Buffer.BlockCopy(vcaProfiles, start, vcaProfilesDay, start, duration);
                                }

                                recordingProfiles = recordingProfilesDay;
                                vcaProfiles = vcaProfilesDay;
                            }

                            // Creates a group for every recording/VCA pair used in the day, with
                            // scene 0.
                            for (int i = 0; i < recordingProfiles.Length; ++i)
                                m_profilesList.GetProfileControl(recordingProfiles[i], vcaProfiles[i], 0, true);

                            // Builds the camera's values for the combined period from the chosen
                            // per-slot profiles and sets them on the new day.
                            var hp = new HolidaysPeriod(p, recordingProfiles, vcaProfiles);
                            day.SetIntervals(hp.Values);
                        }
                    }
                }

                m_profilesList.UpdateGUI();
                CheckButtons();
            });

            // Raised after the layout action whether or not any day was added. The dialog is
            // disposed only after its Holidays have been read.
            OnValueChanged();
            importDialog.Dispose();
        }

        /// <summary>
        /// Iif sunday returns 6 (after sunday) otherwise one day previous
        /// Because dotNet week starts with sunday and we needs start monday
        /// </summary>
        /// <param name="day"></param>
        /// <returns></returns>
        private int DayOfWeekToInt(DayOfWeek day)
        {
            // Maps .NET's Sunday-first numbering to a Monday-first index: Monday gives 0,
            // Wednesday (3) gives 2, Saturday gives 5 and Sunday gives 6.
            if (day == DayOfWeek.Sunday)
                return 6;
            return ((int) day) - 1;
        }

        /// <summary>
        /// Looks up every UI text of this class in the "ScheduleControl" translation context.
        /// </summary>
        private string tr(string text) { return Translator.Translate("ScheduleControl", text); }

        /// <summary>
        /// Creates a control from an initial configuration, member of a subscene mode. Handle OnValueChanged event.
        /// </summary>
        /// <param name="mode">Mode of the widget.</param>
        public TabPageRecScheduler(SheetModeEnum mode)
            : base(mode == SheetModeEnum.Weekdays ? 7 : 25, mode, 3*256 + 1, 10, true, false, mode == SheetModeEnum.Holidays, mode == SheetModeEnum.Holidays)
        {
            // When a profile value changes in the list, every editor cell holding the old value is
            // updated to the new one.
            m_profilesList.updateProfile += (int old, int newVal) =>
            {
                m_weekTimeEdit.Update(old, newVal);
            };

            // The scene-mode column is offered only on the weekday sheet; SetValuesWeekDays later
            // sets it again from device support.
            m_profilesList.UseSceneMode = mode == SheetModeEnum.Weekdays;

            // Button 4 is Import on the holiday sheet and button 3 is Reset; button 1 is hidden in
            // both modes.
            if (mode == SheetModeEnum.Holidays)
                m_button4.Text = tr("Import from iCalendar");
            m_button3.Text = tr("Reset");
            m_button1.Visible = false;

            // Returns whether more days can still be added. It is false at 25 days already.
            // Otherwise AddDay runs, and the result shows whether the sheet is still below 25.
            m_weekTimeEdit.addRequested += () =>
            {
                bool ok = m_weekTimeEdit.DaysCount < 25;
                if (ok)
                {
                    AddDay();
                    ok = m_weekTimeEdit.DaysCount < 25;
                }
                return ok;
            };
        }

        /// <summary>
        /// Resets the widget to an empty one.
        /// </summary>
        public override void Reset()
        {
            // Runs the base reset and clears the profile list under a single layout suspension.
            DoLayoutAction(() =>
            {
                base.Reset();
                m_profilesList.Clear();
            });
        }

        /// <summary>
        /// Checks if the unit is valid. Used to check that number of scene modes used does not exceed scene modes supported by given model of device.
        /// </summary>
        /// <param name="settings">Configuration of the device in the active dialog.</param>
        /// <param name="parent">Where to send the error message if the input is out of range.</param>
        /// <returns>True if the options are valid.</returns>
        public bool IsValidData(SharedSettingsRS settings, IDynControl parent)
        {
            bool ok = true;
            // Only weekday sheets on devices that support scene modes are checked; every other
            // case returns true.
            if (SheetMode == SheetModeEnum.Weekdays && settings.IsSceneModeSupported)
            {
                DayTimeUnits[] dt = m_weekTimeEdit.GetDayTimeUnits();

                foreach (IDevice device in settings.Target.Devices)
                {
                    // Builds a scene-mode schedule from the editor's cells. The script is rejected
                    // when it is longer than 6054, with one error message for each device in the
                    // target.
                    SceneModeSchedule sms = new SceneModeSchedule("", 0);

                    SchedulerSaveValues.SetScheduleWeekDays(sms, dt, SchedulerSaveValues.GetSceneProfile);

                    if (sms.EventScript.Length > 6054)
                    {
                        ok = false;
                        parent.AddErrorMessage(string.Format(tr("The scheduler is not configured properly for device {0} - too many Scene modes defined.\n"), device.URL.ID));
                    }
                }
            }
            return ok;
        }

        /// <summary>
        /// Saves unit values into a configuration.
        /// </summary>
        /// <param name="ctrl">Dialog used for signalling problem with imput values.</param>
        /// <param name="settings">Internal device settings.</param>
        public void Save(IDynControl ctrl, SharedSettingsRS settings)
        {
            DayTimeUnits[] dt = m_weekTimeEdit.GetDayTimeUnits();

            // The holiday save also gets VCAByDay and RecByDay to fill holiday slots from day
            // defaults. On both sheets VCA counts as disabled when the list has it off or the
            // device is a dome.
            if (SheetMode == SheetModeEnum.Weekdays)
                SchedulerSaveValues.SaveWorkDays(ctrl, settings, dt, m_profilesList.VcaDisabled || m_sharedSettigns.IsDome, VcaProfiles);

            if (SheetMode == SheetModeEnum.Holidays)
                SchedulerSaveValues.SaveHolidays(ctrl, settings, dt, m_profilesList.VcaDisabled || m_sharedSettigns.IsDome, VcaProfiles, VCAByDay, RecByDay);
        }

        /// <summary>
        /// Holiday profiles come first, then weekday ones; duplicates are kept.
        /// </summary>
        private List<byte> VcaProfiles(Camera camera)
        {
            var list = new List<byte>();
            if (GetVCAProfilesHolidays != null) list.AddRange(GetVCAProfilesHolidays(camera));
            if (GetVCAProfilesWeekday != null) list.AddRange(GetVCAProfilesWeekday(camera));
            return list;
        }

        /// <summary>
        /// Returns the distinct VCA profile numbers the current editor contents would write for
        /// this camera. The list is empty when VCA is disabled.
        /// </summary>
        internal List<byte> VcaProfilesUsed(Camera camera)
        {
            var vcaProfilesUsed = new List<byte>();
            if (m_profilesList.VcaDisabled) return vcaProfilesUsed;

            // Camera IDs are one-based, and the array index is zero-based. An ID of 0 makes
            // Convert.ToUInt16 throw an OverflowException.
            var index = Convert.ToUInt16(camera.ID - 1);

            RcpPlusValue val;
            if (SheetMode == SheetModeEnum.Holidays)
            {
                // Reads the device's stored holiday data for this camera, or passes null when the
                // device has no value. The editor's holiday cells are then merged in using VCA
                // profiles.
                val = camera.Device.GetDeviceValue(0x0a67);
                var holidays = new HDRecordHolidays(val != null ? val.GetByteArray(index) : null);

                SchedulerSaveValues.UpdateHolidays(holidays, m_weekTimeEdit.GetDayTimeUnits(), camera, VCAByDay, SchedulerSaveValues.GetVCAProfile);

                // Collects the VCA byte of every schedule item of every holiday, removes
                // duplicates within each item and then across all items.
                IEnumerable<byte[]> list =
                    from h in holidays.HolidaySchedule
                    select h.HDRecordScheduleItem.GetOneByteRepresentation();

                var distinct = from items in list select items.Distinct();
                var all = new List<byte>();
                foreach (var item in distinct) all.AddRange(item);

                vcaProfilesUsed = all.Distinct().ToList();
            }

            if (SheetMode == SheetModeEnum.Weekdays)
            {
                // Same idea for weekdays. The stored week schedule is overwritten with the
                // editor's VCA values, and the distinct bytes are returned.
                val = camera.Device.GetDeviceValue(0x0a66);
                var config = new HDRecordSchedule(val != null ? val.GetByteArray(index) : null);
                SchedulerSaveValues.SetScheduleWeekDays(config, m_weekTimeEdit.GetDayTimeUnits(), SchedulerSaveValues.GetVCAProfile);
                vcaProfilesUsed = config.GetOneBytePerValueRepresentation().Distinct().ToList();
            }
            return vcaProfilesUsed;
        }

        /// <summary>
        /// Inverse of GetIndex. Bits 8–15 give the VCA profile, bits 4–7 the recording profile and
        /// bits 0–3 the scene mode. For example, 0x0123 gives vca 1, recording 2, scene 3.
        /// </summary>
        internal static void DecomposeProfile(int profile, out byte recording, out byte vca, out byte scene)
        {
            recording = vca = scene = 0;
            vca = (byte) ((profile >> 8) & 0xff); // 8 bits for VCA profile
            recording = (byte) ((profile >> 4) & 0xf); // 4 bits for recording profile
            scene = (byte) (profile & 0xf); // 4 bits for scene mode
        }

        /// <summary>
        /// Packs the three profiles into one cell value. Recording 2, VCA 1, scene 3 gives 0x123 =
        /// 291. Recording and scene are masked to 4 bits, so a recording profile of 18 is stored as
        /// 2.
        /// </summary>
        internal static int GetIndex(byte recordingProfile, byte vca, byte sceneMode = 0)
        {
            return ((vca & 0xff) << 8) | ((recordingProfile & 0xf) << 4) | (sceneMode & 0xf);
        }

        /// <summary>
        /// Sets intervals from an initial configuration, at the range of valid recording profiles.
        /// </summary>
        /// <param name="devices">Devices defined in the initial configuration.</param>
        /// <param name="videoInputCount">Number of video inputs of the first device.</param>
        /// <returns>True if the operation succeeded.</returns>
        public bool SetValues(ArrayList devices, int videoInputCount)
        {            
                // Always throws; callers must use the SharedSettingsRS overload.
                throw new Exception("Obsolete");
        }

        /// <summary>
        /// Sets intervals from an initial configuration, at the range of valid recording profiles.
        /// </summary>
        /// <param name="settings">Configuration of the device.</param>
        /// <returns>True if the operation succeeded, false otherwise.</returns>
        public bool SetValues(SharedSettingsRS settings)
        {
            // The name maps are set before loading, because the loaders look values up in them and
            // add names for unknown profiles.
            m_profilesList.RecordingProfileNames = settings.RecordingProfiles;
            m_profilesList.VCAProfileNames = settings.VcaProfiles;

            if (SheetMode == SheetModeEnum.Weekdays)
                m_profilesList.SceneModeNames = settings.SceneModesList;

            // Must be stored before the loaders run, since they read m_sharedSettigns throughout.
            m_sharedSettigns = settings;
            var ok = (SheetMode == SheetModeEnum.Weekdays) ? SetValuesWeekDays() : SetValuesHolidays();
            // Sorts the list once loading has added every group.
            m_profilesList.Sort();

            CheckButtons();
            return ok;
        }

        /// <summary>
        /// Checkes enabled property of export and default buttons.
        /// </summary>
        protected override void CheckButtons()
        {
            // 25 days is the holiday sheet's maximum, the same figure used in ImportHolidays and
            // addRequested.
            bool wldsFull = (m_weekTimeEdit.DaysCount >= 25);

            // Import is usable only on the holiday sheet, below 25 days and when not read-only.
            m_button4.Enabled = !wldsFull && SheetMode == SheetModeEnum.Holidays && !m_readOnly;
            m_button4.Visible = SheetMode == SheetModeEnum.Holidays;
            m_button3.Visible = true;
            m_button3.Enabled = !m_readOnly;
        }

        /// <summary>
        /// Handles Reset button click
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="e">Event arguments.</param>
        protected override void OnButton3Click(object sender, EventArgs e)
        {
            // Nothing can be reset before SetValues has supplied settings.
            if (m_sharedSettigns == null)
                return;

            if (SheetMode == SheetModeEnum.Weekdays)
                DefaultWeekdays();

            if (SheetMode == SheetModeEnum.Holidays)
                DefaultHolidays();
        }

        /// <summary>
        /// Handle Import button click
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        protected override void OnButton4Click(object sender, EventArgs e)
        {
            if (SheetMode == SheetModeEnum.Holidays)
                ImportHolidays(sender, e);
        }

        /// <summary>
        /// Defines new holiday period.
        /// </summary>
        protected override void AddDay()
        {
            // Both values are overwritten by ShowMonthCalendar; declining the calendar returns
            // with no change.
            DateTime start = DateTime.Now, end = DateTime.Now;
            if (!ShowMonthCalendar(out start, out end))
                return;

            // The period runs from start up to, but not including, end.
            var period = new HolidaysPeriod(start, end - start);
            var descrp = DateTimeTools.ToStringDMY(start, end.AddSeconds(-1)); // the last day, not the day after

            // When the editor refuses the day and returns null, no intervals are set, but the GUI
            // update and change event below still run.
            var day = m_weekTimeEdit.AddDay(period.GetHashCode(), descrp, period);
            if (day != null)
            {
                day.Changed = true;
                day.CurrentUnitValue = m_profilesList.SelectedItem;

                foreach (Camera camera in m_sharedSettigns.Target.Cameras)
                {
                    // Day index 6 gives the holiday default profiles for this camera.
                    byte[] holidayRecordProfiles = RecByDay(camera, 6);
                    byte[] holidayVCAProfiles = VCAByDay(camera, 6);

                    for (int i = 0; i < holidayRecordProfiles.Length; ++i)
                        m_profilesList.GetProfileControl(holidayRecordProfiles[i], holidayVCAProfiles[i], 0, true); //this is used to force creation of group

                    // The period is rebuilt for each camera from the previous one with that
                    // camera's profiles and applied to the same day.
                    period = new HolidaysPeriod(period, holidayRecordProfiles, holidayVCAProfiles);
                    day.SetIntervals(period.Values, true);
                }
            }

            m_profilesList.UpdateGUI();
            CheckButtons();
            OnValueChanged();
        }

        /// <summary>
        /// Removes selected holiday periods.
        /// </summary>
        protected override void RemoveDays()
        {
            // The selection is taken before layout is suspended. An empty selection changes
            // nothing but still updates the buttons.
            List<int> days = SelectDaysToRemove();

            DoLayoutAction(() =>
            {
                if (days.Count > 0)
                {
                    m_weekTimeEdit.RemoveDays(days);
                    OnValueChanged();
                }

                CheckButtons();
            });
        }

        /// <summary>Do suspend/resume layout process for largest controls in tab</summary>
        protected void DoLayoutAction(Action action)
        {
            // Suspends this control and its two large children, runs the action, resumes the
            // children before the tab, then invalidates to repaint once.
            SuspendLayout();
            m_weekTimeEdit.SuspendLayout();
            m_profilesList.SuspendLayout();

            //User action
            action();

            m_weekTimeEdit.ResumeLayout();
            m_profilesList.ResumeLayout();
            ResumeLayout();
            Invalidate();
        }

        /// <summary>
        /// Sets profiles' intervals for weekdays and weekends.
        /// </summary>
        /// <returns>True if the operation succeeded.</returns>
        private bool SetValuesWeekDays()
        {
            var ok = true;

            // Scene-mode use follows device support, and VCA follows support and the dome flag,
            // before any schedules load.
            m_profilesList.UseSceneMode = m_sharedSettigns.IsSceneModeSupported;
            m_profilesList.VcaDisabled = !m_sharedSettigns.IsVCASupported || m_sharedSettigns.IsDome;
            m_profilesList.SceneModeDisabled = m_sharedSettigns.SceneModesCount.MultipleValue;

            // Flag, which shows whether we encountered an invalid VCA profile. This is used to issue a single message if an invalid profile was found.
            bool invalidVCAProfileFound = false;

            DoLayoutAction(() =>
            {
                //intelligence profiling
                foreach (var dev in m_sharedSettigns.Target.Devices.Where(d => d.Type == DeviceType.DinionAutodome))
                {
                    // Autodome devices without a stored schedule are skipped.
                    if (dev.HDRecordSchedule == null) continue;

                    foreach (ushort vect in dev.HDRecordSchedule.Keys.Cast<ushort>())
                    {
                        // Number of cells for seven days, matching the editor's week layout.
                        var len = HDRecordScheduleItem.BytesCount * 2/*DayEntriesCount*/ * 7/*DayCount*/;
                        // Autodome schedules carry only recording profiles, so VCA and scene are
                        // packed as 0.
                        var profiles = m_sharedSettigns.WeekRec(vect, dev);
                        var config = new int[len];

                        for (var i = 0; i < len; ++i)
                        {
                            if (!m_profilesList.RecordingProfileNames.ContainsKey(profiles[i]))
                                m_profilesList.UpdateRecordingValueMap(profiles[i], RecordingProfiles3.GetProfileName(profiles[i], false));

                            config[i] = GetIndex(profiles[i], 0, 0);
                            m_profilesList.GetProfileControl(profiles[i], 0, 0, true); //this is used to force creation of group
                        }

                        // Each schedule vector is written to the editor in turn.
                        m_weekTimeEdit.Set(config);
                    }
                }

                //all inputs
                foreach (Camera camera in m_sharedSettigns.Target.Cameras.Where(c => c.Device.Type != DeviceType.DinionAutodome))
                {
                    // Virtual-line cameras are not loaded.
                    if (camera.VirtualLine)
                    {
                        continue;
                    }
                    //recording, vca profiles
                    var len = HDRecordScheduleItem.BytesCount * 2 /*DayEntriesCount*/ * 7/*DayCount*/;

                    bool vcaDisabled = false;
                    // Recording, VCA and scene arrays for the whole week. WeekVCA can report that
                    // VCA is disabled for this camera.
                    byte[][] schedules = new byte[][] { m_sharedSettigns.WeekRec(camera), m_sharedSettigns.WeekVCA(camera, out vcaDisabled), m_sharedSettigns.WeekScene(camera) };

                    if (vcaDisabled)
                        m_profilesList.VcaDisabled = true;

                    //missing profile
                    if (schedules.All(sc => sc != null) == false ||
                        (schedules.Select(sc => sc.Length).Distinct().Count() != 1 ||
                         schedules.Select(sc => sc.Length).First() != len))
                    {
                        // If any array is null, the lengths differ or they are not len long, the
                        // camera is skipped. The result becomes false, and other cameras still
                        // load.
                        ok = false;
                        continue;
                    }
                    var config = new int[len];
                    for (var i = 0; i < len; ++i)
                    {
                        // Unknown recording profiles get a generated name so they still appear in
                        // the list.
                        if (!m_profilesList.RecordingProfileNames.ContainsKey(schedules[0][i]))
                            m_profilesList.UpdateRecordingValueMap(schedules[0][i], RecordingProfiles3.GetProfileName(schedules[0][i], false));

                        // An unknown VCA profile gets an invalid-profile name and turns VCA off.
                        // The flag makes the warning appear once, after all cameras.
                        if (!vcaDisabled && !m_profilesList.VCAProfileNames.ContainsKey(schedules[1][i]))
                        {
                            m_profilesList.UpdateVCAValueMap(schedules[1][i], RecordingProfiles3.GetInvalidProfileName(schedules[1][i]));
                            invalidVCAProfileFound = true;
                            m_profilesList.VcaDisabled = true;
                        }

                        // The packed value drives the cell colour; the matching group is created
                        // on the next line.
                        config[i] = GetIndex(schedules[0][i], schedules[1][i], schedules[2][i]);
                        m_profilesList.GetProfileControl(schedules[0][i], schedules[1][i], schedules[2][i], true);
                        //this is used to force creation of group
                    }

                    m_weekTimeEdit.Set(config);
                }

                m_profilesList.UpdateGUI();
            });

            if (invalidVCAProfileFound)
            {
                // Sent once, however many invalid VCA values were found.
                m_sharedSettigns.SendMessage(tr("VCA configuration contains invalid values."));
            }

            return ok;
        }

        /// <summary>
        /// Sets configuration of recording scheduler to default for weekdays.
        /// </summary>
        protected void DefaultWeekdays()
        {
            // Here VCA is disabled only by lack of support, without the dome check that
            // SetValuesWeekDays applies.
            m_profilesList.UseSceneMode = m_sharedSettigns.IsSceneModeSupported;
            m_profilesList.VcaDisabled = !m_sharedSettigns.IsVCASupported;

            m_profilesList.ClearCache();

            //find first scene mode and VCA in list
            byte scene = 0, vca = 0;
            // The first scene mode and the first VCA profile are used where supported and present;
            // otherwise 0 is used.
            if (m_sharedSettigns.IsSceneModeSupported && m_sharedSettigns.SceneModesList.Count > 0)
                scene = (byte) m_sharedSettigns.SceneModesList.First().Key;

            if (m_sharedSettigns.IsVCASupported && m_sharedSettigns.VcaProfiles.Count > 0)
                vca = (byte) m_sharedSettigns.VcaProfiles.First().Key;

            // A weekend day fills every cell with the WeekEnd profile. A work day has 32 WorkDay,
            // 40 AlarmDay and 24 WorkDay cells, 96 in all. Both must be the same length because
            // each day's block starts at index times profile.Length.
            var weekend = Enumerable.Repeat((byte) SpecialDay.WeekEnd, HDRecordScheduleItem.BytesCount*2).ToArray();
            var weekDay = Enumerable.Repeat((byte) SpecialDay.WorkDay, 16*2)
                .Concat(Enumerable.Repeat((byte) SpecialDay.AlarmDay, 20*2))
                .Concat(Enumerable.Repeat((byte) SpecialDay.WorkDay, 12*2)).ToArray();

            //NOTE: When the list is modifyed, the section that prunes unused items (at the end of this function (if)) must receive the same subset of the list.
            m_profilesList.UpdateGUI();
            // One cell per slot for all seven days.
            var config = new int[HDRecordScheduleItem.BytesCount * 2*7];

            //do all profiles
            var usedIndexes = new List<int>();

            // save old items, because GetProfileControl(..) creates new ones
            var oldItems = new List<int>(m_profilesList.CurrentIndexes);

            // Days 0–4 take the work-day pattern and 5–6 the weekend pattern. DayMapRcpp gives the
            // storage position of each day.
            DoLayoutAction(() =>
            {
                for (var i = 0; i < 7; ++i)
                {
                    var profile = weekDay;
                    if (i >= 5)
                        profile = weekend;

                    var index = HDRecordSchedule.DayMapRcpp[i];
                    for (var j = 0; j < profile.Length; ++j)
                    {
                        if (!m_profilesList.RecordingProfileNames.ContainsKey(profile[j]))
                            m_profilesList.UpdateRecordingValueMap(profile[j], RecordingProfiles3.GetProfileName(profile[j], false));

                        var sm = GetIndex(profile[j], vca, scene);
                        // With 96 slots per day, a mapped index of 2 fills cells 192 to 287.
                        config[index*profile.Length + j] = sm;

                        if (!usedIndexes.Contains(sm))
                            usedIndexes.Add(sm);

                        m_profilesList.GetProfileControl(profile[j], vca, scene, true);
                    }
                }
                
                // Clears the existing intervals before the new week is written.
                m_weekTimeEdit.SetAllIntervals(false, true);
                m_weekTimeEdit.Set(config);

                //remove unused groups
                foreach (var item in oldItems)
                {
                    // Groups that existed before the reset and are not used by the default week
                    // are removed.
                    if (!usedIndexes.Contains(item))
                        m_profilesList.RemoveGroup(item);
                }

                m_profilesList.UpdateGUI();
                OnValueChanged();
            });
        }

        private byte[] RecByDay(Camera camera, int weekDay)
        {
            // The default is the first known recording profile, or 0 when none exist.
            var profile = Convert.ToByte(m_profilesList.RecordingProfileNames.Keys.DefaultIfEmpty(0).First());

            if (weekDay == 6)
            {
                // For day 6, a profile whose name matches the translated "Weekend" is preferred
                // when one exists.
                var weekend = m_profilesList.RecordingProfileNames.Where(x => x.Value == tr("Weekend"));
                if (weekend.Count() > 0)
                    profile = Convert.ToByte(weekend.First().Key);
            }

            return m_sharedSettigns.RecByDay(camera, weekDay, profile);
        }

        private byte[] VCAByDay(Camera camera, int weekDay)
        {
            bool vcaDisabled = false;
            // If the settings report VCA as disabled for this camera, the list's VCA column is
            // turned off as a side effect.
            var vca = m_sharedSettigns.VCAByDay(camera, weekDay, out vcaDisabled);

            if (vcaDisabled)
                m_profilesList.VcaDisabled = true;

            return vca;
        }

        /// <summary>Space size</summary>
        private static int s_space = WinUtil.REM_0_5;

        /// <summary>
        /// Holds the imported events that share one grouping key. StartDay is the day their merged
        /// period starts on.
        /// </summary>
        private class iCalImportHolidayPeriods
        {
            public DateTime              StartDay;
            public List<HolidaysPeriod>  Periods = new List<HolidaysPeriod>();

            public iCalImportHolidayPeriods(HolidaysPeriod period)
            {
                StartDay = period.StartDate;
                Periods.Add(period);
            }

            public iCalImportHolidayPeriods(DateTime startDate, HolidaysPeriod period)
            {
                StartDay = startDate;
                Periods.Add(period);
            }

            public HolidaysPeriod Combine()
            {
                var sb = new StringBuilder();
                // The end starts at StartDay and moves to the latest event end found.
                var endDate = new DateTime(StartDay.Ticks);

                foreach (var period in Periods)
                {
                    var p = period.StartDate + period.Duration;
                    if (p > endDate)
                        endDate = p;

                    if (sb.Length > 0)
                        sb.Append(' ');

                    // Each event adds its summary to the description, or its date range when it
                    // has no summary.
                    if (string.IsNullOrEmpty(period.iCallSummary))
                    {
                        sb.Append(period.StartDate.ToShortDateString());
                        sb.Append('-');
                        sb.Append(p.ToShortDateString());
                    }
                    else
                    {
                        sb.Append(period.iCallSummary);
                    }

                    // Part-day events also add their times, for example " (09:00-12:30)".
                    if (period.Duration.TotalDays < 1.0)
                        sb.Append(string.Format(" ({0:D2}:{1:D2}-{2:D2}:{3:D2})", period.StartDate.TimeOfDay.Hours, period.StartDate.TimeOfDay.Minutes,
                            p.TimeOfDay.Hours, p.TimeOfDay.Minutes));
                }

                // The span is rounded up to whole days. With StartDay at 00:00 and a latest end at
                // 14:30, the extra is 14.5 h, 9.5 h is added and the result is 24 h. An exact 48 h
                // stays unchanged.
                var duration = endDate - StartDay;
                var extra = duration.TotalHours%24.0;
                if (extra != 0.0)
                    duration += TimeSpan.FromHours(24.0 - extra);

                // The joined description becomes the summary of the merged period.
                var p2 = new HolidaysPeriod(sb.ToString(),"",StartDay, duration);

                return p2;
            }
        }
    }
}
