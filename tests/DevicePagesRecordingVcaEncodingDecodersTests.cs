using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;
#if DYNLAYOUT_IN_BUILD
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.GridView;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using StandIn = DeviceStandIn.Device;
#endif

namespace ConfigManager.Tests
{
    /// <summary>
    /// The device pages of recording, VCA, image and encoding and decoders and monitor walls,
    /// built from conf/DeviceConfig/pages/*.xml against the device stand-in.
    /// </summary>
    public class DevicePagesRecordingVcaEncodingDecodersTests
    {
#if DYNLAYOUT_IN_BUILD
        private static readonly Sanford.Threading.DelegateQueue Sync = new Sanford.Threading.DelegateQueue();

        static DevicePagesRecordingVcaEncodingDecodersTests()
        {
            if (DeviceTypes.DeviceTypeInfo.Count == 0)
            {
                DeviceTypes.Init();
            }
            DeviceManager.Init(Sync);
            CMSecurity.EncryptConnection = CMSecurity.EncryptionEn.Optional;
            if (DynControlCollection.Control.Count == 0)
            {
                DynControlCollection.LoadControls();
            }
            ConfigXmlCollectionFactory.Instance.LoadAll();
        }

        private static void RunOnUiThread(Action action)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(90000), "The UI thread did not finish");
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        private static void Pump(int milliseconds, Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds && !done())
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>Builds the page with that absolute CID for the device as the main window does and waits for its values.</summary>
        private static FormsDynTabPage OpenPage(RcppDevice device, string pageCid, ConfigXml configXml = null)
        {
            configXml ??= ConfigXmlCollectionFactory.ConfigXmlCollection.GetConfigXml(device.GetHwSwKey());
            ConfigXmlPage xmlPage = configXml.ConfigXmlPages.Single(p => p.AbsoluteCID == pageCid);
            // The device as the tree selects it (Devices mode: the VCA page's live video finds its device only so).
            var resourceView = new LineResourceView(CM_Resource.Devices, null, new IoTarget(new[] { device }));
            var page = new FormsDynTabPage(new LogicDynTabControl(resourceView, null), xmlPage, configXml.ConfigXmlPageGroups, new Size(1200, 900));
            // As in the program, the page is built on the thread that the device manager posts to (the main window's
            // there): what its controls post meanwhile (a group's UpdateStatus makes its handle) runs after it, not beside it.
            page.Sync.Invoke(new Action(() =>
            {
                page.CreatePage();
                // A page starts frozen and loads nothing until it is activated (LogicDynTabPage.Activate).
                page.Freeze(false);
            }), null);
            Load(page);
            return page;
        }

        private static void Load(LogicDynTabPage page)
        {
            bool loaded = false;
            page.LoadValues(p => loaded = true);
            Pump(20000, () => loaded);
        }

        /// <summary>Builds and loads a page of one group (CIDs /p/g/...) of the given controls for the device through OpenPage.</summary>
        private static FormsDynTabPage OpenGroup(RcppDevice device, string controls)
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "group-" + Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                File.WriteAllText(Path.Combine(dir, "p.xml"), "<config match=\"^hw\"><page name=\"P\" id=\"p\" pgroup=\"Camera\"><group name=\"G\" id=\"g\">" + controls + "</group></page></config>");
                return OpenPage(device, "/p", new ConfigXmlCollection(new[] { dir }).GetConfigXml(device.GetHwSwKey()));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        private static void Save(LogicDynTabPage page)
        {
            bool saved = false;
            page.SaveValues(p => saved = true);
            Pump(20000, () => saved);
        }

        /// <summary>The stand-in's values as a camera: device.txt, then camera.txt.</summary>
        private static readonly string Camera = string.Join(",", new[] { "device.txt", "camera.txt" }.Select(f => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f)));

        /// <summary>Each named control of the group is on the page.</summary>
        private static void AssertPlaced(LogicDynTabPage page, string group, params string[] cids)
        {
            foreach (string cid in cids)
                Assert.True(page.GetControlByCID(group + cid) != null, group + cid + " is not on the page");
        }

        private static async Task<RcppDevice> Connect(StandIn standIn)
        {
            var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
            // Connected before any window exists: a control made on this thread would take its continuations.
            Task connect = device.Connect();
            Assert.Same(connect, await Task.WhenAny(connect, Task.Delay(20000)));
            await connect;
            return device;
        }

        /// <summary>A UI thread's context that keeps what is posted to it until the thread runs it.</summary>
        private class QueueContext : SynchronizationContext
        {
            private readonly System.Collections.Concurrent.ConcurrentQueue<Action> m_posted = new System.Collections.Concurrent.ConcurrentQueue<Action>();

            public override void Post(SendOrPostCallback d, object state) => m_posted.Enqueue(() => d(state));

            public void Run()
            {
                while (m_posted.TryDequeue(out Action action))
                    action();
            }
        }

        private static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        [Fact]
        public async Task TheRecordingPageIsPlacedAndTheHolidayImportReadsAnIcsFile()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", Camera }))
            {
                var device = await Connect(standIn);
                try
                {
                    RunOnUiThread(() =>
                    {
                        FormsDynTabPage page = OpenPage(device, "/recording");
                        AssertPlaced(page, "/recording/profiles/", "RecordingProfiles");
                        AssertPlaced(page, "/recording/scheduler/", "RecordingScheduler");
                        AssertPlaced(page, "/recording/targets/", "RecTargetPreference", "RecStatus", "RemoteVideoDevice", "StorageAccounts", "CameraList", "CameraLines");
                        // The scheduler loads from the stand-in's camera values (mass storage, schedules, holidays) and is
                        // not locked ("Not all of the selected devices have a hard drive.").
                        IDynControl scheduler = page.GetControlByCID("/recording/scheduler/RecordingScheduler");
                        Pump(10000, () => scheduler.State == ControlState.Loaded);
                        Assert.Equal(ControlState.Loaded, scheduler.State);
                        // The recording profiles show profile 1 (fixedIndex: with no index they stopped on profile -1 and
                        // stayed loading) from the stand-in's recording profiles.
                        IDynControl profiles = page.GetControlByCID("/recording/profiles/RecordingProfiles");
                        Pump(10000, () => profiles.State == ControlState.Loaded);
                        Assert.Equal(ControlState.Loaded, profiles.State);
                    });
                }
                finally
                {
                    device.Dispose();
                }
            }

            // The scheduler's holiday tab imports from a calendar file picked in its dialog.
            string ics = Path.Combine(Path.GetTempPath(), "holidays_" + Guid.NewGuid().ToString("N") + ".ics");
            int year = DateTime.Now.Year + 1;
            File.WriteAllText(ics, "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//test//EN\r\n"
                + $"BEGIN:VEVENT\r\nUID:1\r\nDTSTART;VALUE=DATE:{year}0501\r\nDTEND;VALUE=DATE:{year}0502\r\nSUMMARY:Labour Day\r\nEND:VEVENT\r\n"
                + $"BEGIN:VEVENT\r\nUID:2\r\nDTSTART;VALUE=DATE:{year}1225\r\nDTEND;VALUE=DATE:{year}1227\r\nSUMMARY:Christmas\r\nEND:VEVENT\r\n"
                + "END:VCALENDAR\r\n");
            try
            {
                RunOnUiThread(() =>
                {
                    // Mono's WinForms context posts to the thread that made the first control of the process (an
                    // earlier test's), so this UI thread runs what the import posts itself, while it pumps.
                    var form = new CalImportForm(0);
                    form.Show();
                    var context = new QueueContext();
                    SynchronizationContext.SetSynchronizationContext(context);
                    Field<ComboBox>(form, "m_importSource").SelectedIndex = 1;
                    Field<TextBox>(form, "m_filePath").Text = ics;
                    typeof(CalImportForm).GetMethod("OnImportClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });
                    Pump(10000, () => { context.Run(); return form.Holidays.Count > 0; });
                    Assert.True(form.Holidays.Count == 2, Field<Control>(form, "m_status").Text);
                    Assert.Equal(new[] { "Labour Day", "Christmas" }, form.Holidays.Select(h => h.iCallSummary));
                    Assert.Equal(new DateTime(year, 12, 25), form.Holidays[1].StartDate);
                    Assert.Equal(TimeSpan.FromDays(2), form.Holidays[1].Duration);
                    form.Close();

                    // The same file given as a file URI in the URL field.
                    form = new CalImportForm(0);
                    form.Show();
                    Field<ComboBox>(form, "m_importSource").SelectedIndex = 2;
                    Field<TextBox>(form, "m_url").Text = new Uri(ics).AbsoluteUri;
                    // Showing the URL field made its controls, which set the WinForms context again.
                    SynchronizationContext.SetSynchronizationContext(context);
                    typeof(CalImportForm).GetMethod("OnImportClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });
                    Pump(10000, () => { context.Run(); return form.Holidays.Count > 0; });
                    Assert.True(form.Holidays.Count == 2, Field<Control>(form, "m_status").Text);
                    form.Close();
                });
            }
            finally
            {
                File.Delete(ics);
            }
        }

        [Fact]
        public async Task ARecordingProfileChangeIsSaved()
        {
            // The save writes line 1's encoder profiles (CompressionProf), which the load reads as MPEG4CompressionSettings:
            // under two tags that value was never read, so its write was never sent and the save ended after 10 s.
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", Camera }))
            {
                var device = await Connect(standIn);
                try
                {
                    RunOnUiThread(() =>
                    {
                        FormsDynTabPage page = OpenPage(device, "/recording");
                        IDynControl profiles = page.GetControlByCID("/recording/profiles/RecordingProfiles");
                        Pump(10000, () => profiles.State == ControlState.Loaded);
                        ((ComboBox)page.GetControlByCID("/recording/profiles/StreamProfile1").Control).SelectedIndex = 2;
                        profiles.SaveValues();
                        Pump(8000, () => profiles.State != ControlState.Saving);
                        Assert.Equal(ControlState.Loaded, profiles.State);
                    });
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        [Fact]
        public async Task ARecordingProfileNameThatDiffersBetweenCamerasIsKeptOnSave()
        {
            // Profile 1 is named "Profile 1" on one camera and "Night" on the other, so the profiles' index tab lists it
            // by the multiple placeholder; the profiles that the save writes keep each camera's own name. Both record
            // locally (a span of recording 1), so their profiles are written.
            string recording = Path.Combine(Path.GetTempPath(), "recording_" + Guid.NewGuid().ToString("N") + ".txt");
            string night = Path.Combine(Path.GetTempPath(), "night_" + Guid.NewGuid().ToString("N") + ".txt");
            string profiles = File.ReadLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "camera.txt")).First(l => l.StartsWith("0AD00C30 1 "));
            int name = profiles.IndexOf("50726f66696c652031");
            File.WriteAllText(recording, "0A360C30 1 00 01\n");
            File.WriteAllText(night, profiles.Substring(0, name) + "4e6967687400000000" + profiles.Substring(name + 18) + "\n");
            try
            {
                using (var first = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", Camera + "," + recording }))
                using (var second = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", Camera + "," + recording + "," + night }))
                {
                    var device = await Connect(first);
                    var other = await Connect(second);
                    // Off the thread that the connect was answered on, which the page's answers come in on too.
                    await Task.Yield();
                    try
                    {
                        foreach (RcppDevice camera in new[] { device, other })
                        {
                            // The recording's storage (management mode, span), which the profiles' save asks for.
                            camera.RecordingManager.Init(camera);
                            foreach (var (opCode, num) in new[] { (0x0A890130u, (ushort)0), (0x0A360C30u, (ushort)1) })
                            {
                                var read = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                                camera.ReadDeviceValue((Britetec.RcpPlus.OpCode)opCode, num, new ValueOptions((id, val, vo) => read.TrySetResult(!vo.Error)) { Sync = null });
                                Assert.Same(read.Task, await Task.WhenAny(read.Task, Task.Delay(10000)));
                            }
                        }
                        HDRecordProfile[] written = null;
                        RunOnUiThread(() =>
                        {
                            // The recording page with an index tab of the profiles, whose value map names them.
                            ConfigXml configXml = ConfigXmlCollectionFactory.ConfigXmlCollection.GetConfigXml(device.GetHwSwKey());
                            var xml = new System.Xml.XmlDocument();
                            xml.LoadXml(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "conf", "DeviceConfig", "pages", "recording.xml"))
                                .Replace("<recordingprofiles3 id=\"RecordingProfiles\" fixedIndex=\"1\"/>", "<recordingprofiles3 id=\"RecordingProfiles\" fixedIndex=\"1\"/><dynindextab cid=\"Profiles\" valuemap=\"cm:RecordingProfiles:Profiles\">Profiles</dynindextab>"));
                            var xmlPage = (ConfigXmlPage)typeof(ConfigXmlCollection).GetMethod("CreatePage", BindingFlags.Instance | BindingFlags.NonPublic)
                                .Invoke(ConfigXmlCollectionFactory.ConfigXmlCollection, new object[] { configXml, xml.DocumentElement.SelectSingleNode("page"), new System.Collections.Generic.Dictionary<string, string>() });
                            var page = new FormsDynTabPage(new LogicDynTabControl(new LineResourceView(CM_Resource.Devices, null, new IoTarget(new[] { device, other })), null), xmlPage, configXml.ConfigXmlPageGroups, new Size(1200, 900));
                            IDynControl recordingProfiles = null;
                            page.Sync.Invoke(new Action(() =>
                            {
                                page.CreatePage();
                                // Only the profiles are loaded.
                                recordingProfiles = page.GetControlByCID("/recording/profiles/RecordingProfiles");
                                recordingProfiles.Freeze(false);
                                recordingProfiles.LoadValues();
                            }), null);
                            Pump(10000, () => recordingProfiles.State == ControlState.Loaded);
                            var names = (ValueMap)page.GetControlByCID("/recording/profiles/Profiles").Get("valuemap");
                            Assert.Equal(RecordingProfiles3.GetProfileName(1, true), names.Single(n => n.Value == "1").DisplayString);
                            Assert.True(((RecordingProfiles3)recordingProfiles).m_recordingEnabled[0]);
                            // Profile 1 of each camera as the save fills it in and writes it (the device's answer to
                            // the write replaces the profiles of the device afterwards).
                            written = new[] { device, other }.Select(d => ((HDRecordProfiles)d.HDRecordProfiles[(ushort)1]).Profile[0]).ToArray();
                            recordingProfiles.SaveValues();
                            Pump(8000, () => recordingProfiles.State != ControlState.Saving);
                        });
                        Assert.Equal(new[] { "Profile 1", "Night" }, written.Select(p => p.ProfileName));
                    }
                    finally
                    {
                        device.Dispose();
                        other.Dispose();
                    }
                }
            }
            finally
            {
                File.Delete(recording);
                File.Delete(night);
            }
        }

        /// <summary>The weekday or holiday sheet of the page's scheduler.</summary>
        private static TabPageRecScheduler Sheet(IDynControl scheduler, string name)
        {
            return Field<TabPageRecScheduler>(scheduler.GetType().GetProperty("DControl").GetValue(scheduler), name);
        }

        [Fact]
        public async Task APaintedWeekdayIsWrittenToTheScheduleThePageReads()
        {
            // Monday 8:00-12:15 painted Off is written to the weekly schedule (0A0B) that the load reads: it went to a
            // placeholder command and was lost on reload.
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", Camera }))
            {
                var device = await Connect(standIn);
                try
                {
                    RunOnUiThread(() =>
                    {
                        FormsDynTabPage page = OpenPage(device, "/recording");
                        IDynControl scheduler = page.GetControlByCID("/recording/scheduler/RecordingScheduler");
                        Pump(10000, () => scheduler.State == ControlState.Loaded);
                        var days = Sheet(scheduler, "m_weekdays").WeekTimeEditor.GetDayTimeUnits();
                        int off = days[5].UnitColorId[0];
                        int[] monday = Field<int[]>(days[0].DayTimeEdit, "m_unitValue");
                        for (int unit = 32; unit <= 48; unit++)
                            monday[unit] = off;
                        scheduler.SaveValues();
                        Pump(10000, () => scheduler.State != ControlState.Saving);
                        Load(page);
                        Pump(10000, () => scheduler.State == ControlState.Loaded);
                        days = Sheet(scheduler, "m_weekdays").WeekTimeEditor.GetDayTimeUnits();
                        Assert.Equal(off, days[0].UnitColorId[40]);
                        Assert.NotEqual(off, days[0].UnitColorId[49]);
                    });
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        [Fact]
        public async Task AWeekdayPaintedAfterAReloadIsWritten()
        {
            // The page's camera list asks the camera for the configured cameras of a switching group (D105), which it
            // does not hold: the second failed read (F5) rebuilt the camera's lines from that empty mask, so the save
            // found no line to write the weekly schedule for.
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", Camera }))
            {
                var device = await Connect(standIn);
                for (int i = 0; i < 100 && device.Capabilities.VideoInputCount == 0; i++)
                    await Task.Delay(100);
                try
                {
                    RunOnUiThread(() =>
                    {
                        FormsDynTabPage page = OpenPage(device, "/recording");
                        // Each load of the page loads its camera list (F5 is the second).
                        IDynControl cameraList = page.GetControlByCID("/recording/targets/CameraList");
                        for (int load = 0; load < 2; load++)
                        {
                            Load(page);
                            cameraList.LoadValues();
                            Pump(10000, () => cameraList.State != ControlState.Loading && cameraList.State != ControlState.Idle);
                        }
                        IDynControl scheduler = page.GetControlByCID("/recording/scheduler/RecordingScheduler");
                        Pump(10000, () => scheduler.State == ControlState.Loaded);
                        var days = Sheet(scheduler, "m_weekdays").WeekTimeEditor.GetDayTimeUnits();
                        int off = days[5].UnitColorId[0];
                        int[] thursday = Field<int[]>(days[3].DayTimeEdit, "m_unitValue");
                        for (int unit = 72; unit < 80; unit++)
                            thursday[unit] = off;
                        scheduler.SaveValues();
                        Pump(10000, () => scheduler.State != ControlState.Saving);
                        Load(page);
                        Pump(10000, () => scheduler.State == ControlState.Loaded);
                        days = Sheet(scheduler, "m_weekdays").WeekTimeEditor.GetDayTimeUnits();
                        Assert.Equal(off, days[3].UnitColorId[75]);
                        Assert.Equal(1, device.Camera.Count);
                    });
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        [Fact]
        public async Task TheWeekdaysRepaintTheScheduleALoadSets()
        {
            // A load set each day's units without repainting the day: where nothing else repainted it (the first paint
            // came before the values, the recording kept the sheet read-only), the schedule stayed empty in the window.
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", Camera }))
            {
                var device = await Connect(standIn);
                try
                {
                    RunOnUiThread(() =>
                    {
                        FormsDynTabPage page = OpenPage(device, "/recording");
                        IDynControl scheduler = page.GetControlByCID("/recording/scheduler/RecordingScheduler");
                        Pump(10000, () => scheduler.State == ControlState.Loaded);
                        var days = Sheet(scheduler, "m_weekdays").WeekTimeEditor.GetDayTimeUnits().Select(d => d.DayTimeEdit).ToArray();
                        // The units each day held when it was last asked to repaint.
                        var painted = new int[days.Length][];
                        page.Sync.Invoke(new Action(() =>
                        {
                            // Shown in a window, as the days are painted only there.
                            var form = new Form();
                            form.Controls.Add(page.TabPage);
                            form.Show();
                            for (int i = 0; i < days.Length; i++)
                            {
                                int day = i;
                                days[day].Invalidated += (o, e) => painted[day] = (int[])Field<int[]>(days[day], "m_unitValue").Clone();
                            }
                        }), null);
                        Load(page);
                        Pump(10000, () => scheduler.State == ControlState.Loaded);
                        Assert.Equal(days.Select(d => Field<int[]>(d, "m_unitValue")), painted);
                    });
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        [Fact]
        public async Task TheRecordingPageLetGoDisposesItsCoveredScheduler()
        {
            // The page let go (the device view's RemoveTabPages, as the Remote Portal's database replaces the root) disposed
            // the scheduler's group box, which destroyed the scheduler's handle and whose lock cover let the scheduler go;
            // the scheduler's own Dispose skipped a control without a handle. Mono finalized it later: its holiday sheet's
            // add row disposed its plus button on the finalizer thread, which ended the program.
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = await Connect(standIn);
                try
                {
                    RunOnUiThread(() =>
                    {
                        FormsDynTabPage page = OpenPage(device, "/recording");
                        IDynControl scheduler = page.GetControlByCID("/recording/scheduler/RecordingScheduler");
                        Pump(10000, () => scheduler.State == ControlState.Loaded);
                        Control control = scheduler.Control;
                        page.Sync.Invoke(new Action(() =>
                        {
                            var form = new Form();
                            form.Controls.Add(page.TabPage);
                            form.Show();
                        }), null);
                        Pump(5000, () => control.Parent is Britetec.VidosLite.ConfigManager.Controls.DisabledControlCover);
                        page.Sync.Invoke(new Action(() => page.PrepareToRemove(null)), null);
                        Assert.True(control.IsDisposed);
                    });
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        [Fact]
        public async Task ASchedulerSaveKeepsTheVcaHolidays()
        {
            // With line 1's VCA scheduled (0A65 254) the load reads the VCA schedule and holidays (0A66, 0A67) that the
            // save writes and the VCA profiles' names: it read the schedules under placeholder commands of the RCP+
            // stand-in and the names under another tag than it asked for, so it saw one VCA profile, and the load's and
            // each save's write set the line's mode to it and wrote the VCA holidays empty.
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", Camera }))
            {
                new System.Net.WebClient().DownloadString($"http://127.0.0.1:{standIn.HttpPort}/rcp.xml?command=0x0a65&type=T_OCTET&direction=WRITE&num=1&payload=254");
                var device = await Connect(standIn);
                try
                {
                    RunOnUiThread(() =>
                    {
                        FormsDynTabPage page = OpenPage(device, "/recording");
                        IDynControl scheduler = page.GetControlByCID("/recording/scheduler/RecordingScheduler");
                        Pump(10000, () => scheduler.State == ControlState.Loaded);
                        scheduler.SaveValues();
                        Pump(10000, () => scheduler.State != ControlState.Saving);
                        Load(page);
                        Pump(10000, () => scheduler.State == ControlState.Loaded);
                        // camera.txt's 1 January, VCA profile 0 all day, and the scheduled mode.
                        Assert.Equal(new byte[] { 1, 1, 27, 1 }.Concat(new byte[48]), device.GetDeviceValue(0x0A67).GetByteArray(1));
                        Assert.Equal(254, device.GetDeviceValue(0x0A65).GetByte(1));
                    });
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        [Fact]
        public async Task AnImportedAllDayEventKeepsItsDays()
        {
            // DTEND of an all-day event is exclusive: 4 to 6 July are two days (the import made them three).
            int year = DateTime.Now.Year + 1;
            string ics = Path.Combine(Path.GetTempPath(), "july_" + Guid.NewGuid().ToString("N") + ".ics");
            File.WriteAllText(ics, "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//test//EN\r\n"
                + $"BEGIN:VEVENT\r\nUID:1\r\nDTSTART;VALUE=DATE:{year}0704\r\nDTEND;VALUE=DATE:{year}0706\r\nSUMMARY:July\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n");
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", Camera }))
            {
                var device = await Connect(standIn);
                try
                {
                    RunOnUiThread(() =>
                    {
                        FormsDynTabPage page = OpenPage(device, "/recording");
                        IDynControl scheduler = page.GetControlByCID("/recording/scheduler/RecordingScheduler");
                        Pump(10000, () => scheduler.State == ControlState.Loaded);
                        TabPageRecScheduler holidays = Sheet(scheduler, "m_holidays");
                        // The import dialog is modal: its file is imported and the dialog finished from a timer of its loop.
                        var context = new QueueContext();
                        var timer = new System.Windows.Forms.Timer { Interval = 100 };
                        timer.Tick += (o, e) =>
                        {
                            CalImportForm form = Application.OpenForms.OfType<CalImportForm>().FirstOrDefault();
                            if (form == null)
                                return;
                            if (SynchronizationContext.Current != context)
                            {
                                SynchronizationContext.SetSynchronizationContext(context);
                                Field<ComboBox>(form, "m_importSource").SelectedIndex = 1;
                                Field<TextBox>(form, "m_filePath").Text = ics;
                                typeof(CalImportForm).GetMethod("OnImportClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });
                            }
                            context.Run();
                            if (form.Holidays.Count > 0)
                                form.DialogResult = DialogResult.OK;
                        };
                        timer.Start();
                        typeof(TabPageRecScheduler).GetMethod("ImportHolidays", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(holidays, new object[] { null, EventArgs.Empty });
                        timer.Stop();
                        var july = holidays.WeekTimeEditor.GetDayTimeUnits().Single(d => d.HolidaysPeriod.StartDate == new DateTime(year, 7, 4));
                        Assert.Equal(TimeSpan.FromDays(2), july.HolidaysPeriod.Duration);
                        Assert.Equal($"04.07-05.07.{year}", july.DayTimeEdit.DayTimeLabel.Text); // its last day, not the day after
                    });
                }
                finally
                {
                    device.Dispose();
                    File.Delete(ics);
                }
            }
        }

        [Fact]
        public async Task AHolidayRangePickedInTheCalendarKeepsBothDays()
        {
            // 15 and 16 December picked with "+" are two days: the range's end was its last day plus one second, so one was written.
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", Camera }))
            {
                var device = await Connect(standIn);
                try
                {
                    RunOnUiThread(() =>
                    {
                        FormsDynTabPage page = OpenPage(device, "/recording");
                        IDynControl scheduler = page.GetControlByCID("/recording/scheduler/RecordingScheduler");
                        Pump(10000, () => scheduler.State == ControlState.Loaded);
                        TabPageRecScheduler holidays = Sheet(scheduler, "m_holidays");
                        // The calendar dialog is modal: the range is picked and the dialog closed with OK from a timer of its loop.
                        var timer = new System.Windows.Forms.Timer { Interval = 100 };
                        timer.Tick += (o, e) =>
                        {
                            MonthCalendarDialog dialog = Application.OpenForms.OfType<MonthCalendarDialog>().FirstOrDefault();
                            if (dialog == null)
                                return;
                            dialog.MonthCalendar.SelectionRange = new SelectionRange(new DateTime(2026, 12, 15), new DateTime(2026, 12, 16));
                            dialog.DialogResult = DialogResult.OK;
                        };
                        timer.Start();
                        typeof(TabPageRecScheduler).GetMethod("AddDay", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(holidays, null);
                        timer.Stop();
                        var december = holidays.WeekTimeEditor.GetDayTimeUnits().Single(d => d.HolidaysPeriod.StartDate == new DateTime(2026, 12, 15));
                        Assert.Equal(2, december.HolidaysPeriod.GetHDRecordHoliday().NumberOfDays); // the days the save writes
                        Assert.Equal("15.12-16.12.2026", december.DayTimeEdit.DayTimeLabel.Text);
                    });
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        [Fact]
        public async Task ARowWhoseVcaWasChangedPaintsItsNewValueInAColourOfItsOwn()
        {
            // The selected row changed to another VCA profile: painting went on with its old value (Select returned
            // at once for the row selected already), and the new value took the old value's colour.
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", Camera }))
            {
                var device = await Connect(standIn);
                try
                {
                    RunOnUiThread(() =>
                    {
                        FormsDynTabPage page = OpenPage(device, "/recording");
                        IDynControl scheduler = page.GetControlByCID("/recording/scheduler/RecordingScheduler");
                        Pump(10000, () => scheduler.State == ControlState.Loaded);
                        TabPageRecScheduler weekdays = Sheet(scheduler, "m_weekdays");
                        MultiProfile list = weekdays.ProfileList;
                        int oldValue = list.SelectedItem;
                        object row = Field<object>(list, "m_selected");
                        ((ComboBox)row.GetType().GetField("VCA").GetValue(row)).SelectedIndex = 1;
                        Assert.NotEqual(oldValue, list.SelectedItem);
                        Assert.Equal(list.SelectedItem, Field<int>(weekdays.WeekTimeEditor.GetDayTimeUnits()[3].DayTimeEdit, "m_currentUnitValue"));
                        Assert.NotEqual(list.GetColor(oldValue), list.GetColor(list.SelectedItem));
                    });
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        /// <summary>Opens the recording page in a window with its schedule editable (as after Stop Recording) and runs the check on the window's thread.</summary>
        private static async Task OnShownRecordingPage(Action<TabPageRecScheduler> check)
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", Camera }))
            {
                var device = await Connect(standIn);
                try
                {
                    RunOnUiThread(() =>
                    {
                        FormsDynTabPage page = OpenPage(device, "/recording");
                        IDynControl scheduler = page.GetControlByCID("/recording/scheduler/RecordingScheduler");
                        Pump(10000, () => scheduler.State == ControlState.Loaded);
                        TabPageRecScheduler weekdays = Sheet(scheduler, "m_weekdays");
                        page.Sync.Invoke(new Action(() =>
                        {
                            var form = new Form { Size = new Size(1400, 1000) };
                            form.Controls.Add(page.TabPage);
                            form.Show();
                            typeof(TabPageRecScheduler).GetProperty("ReadOnly", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(weekdays, false);
                            Pump(1000, () => false);
                            check(weekdays);
                        }), null);
                    });
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        [Fact]
        public async Task ARowMergedIntoAnotherLeavesThatRowSelectedAndTheFocusInTheList()
        {
            // The merged row went with the selector that had the focus: the focus moved to row 1 (Off), whose Enter
            // selected it, so painting went on with Off, and the window lost its keys (F5).
            await OnShownRecordingPage(weekdays =>
            {
                MultiProfile list = weekdays.ProfileList;
                var other = list.GetProfileControl(1, 1, 0, true);
                var row = (Control)list.GetProfileControl(0, 1, 0, true);
                list.UpdateGUI();
                var recording = (ComboBox)row.GetType().GetField("Recording").GetValue(row);
                Pump(500, () => false);
                recording.Focus();
                recording.SelectedItem = recording.Items.Cast<Britetec.Controls.ComboBoxItem>().First(item => item.ID == 1);
                Pump(1000, () => row.IsDisposed);
                Assert.True(row.IsDisposed);
                Assert.Equal(other.GetType().GetField("Value").GetValue(other), list.SelectedItem);
                Assert.True(list.ContainsFocus);
            });
        }

        [Fact]
        public async Task TheScheduleAreaFollowsTheRowsOfItsSheets()
        {
            // The tab control kept the height its sheets had when it was made (one row): the Reset button was cut at
            // open, and a third row was hidden below it.
            await OnShownRecordingPage(weekdays =>
            {
                var tabPage = (TabPage)weekdays.Parent;
                Assert.True(tabPage.ClientSize.Height >= weekdays.MinimumSize.Height, "at open");
                weekdays.ProfileList.GetProfileControl(2, 0, 0, true);
                weekdays.ProfileList.GetProfileControl(3, 0, 0, true);
                weekdays.ProfileList.UpdateGUI();
                Pump(1000, () => false);
                Assert.True(tabPage.ClientSize.Height >= weekdays.MinimumSize.Height, "with four rows");
            });
        }

        [Fact]
        public async Task TheVcaPageBuildsTheAnalyticsControlsWithTheVideoSdkOfTheProgram()
        {
            // The VCA controls are built only where the video SDK is found (else each is a "not supported" line).
            Assert.True(Britetec.VidosLite.ConfigManager.Settings.Settings.MediaFeatureInstaled());
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", Camera }))
            {
                var device = await Connect(standIn);
                try
                {
                    RunOnUiThread(() =>
                    {
                        FormsDynTabPage page = OpenPage(device, "/Main_Operation");
                        Assert.IsType<Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.VCA>(page.GetControlByCID("/Main_Operation/vca/Vca"));
                        Assert.IsType<Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA.VcaTamper>(page.GetControlByCID("/Main_Operation/vca/VcaTamper"));
                        AssertPlaced(page, "/Main_Operation/vca/", "VcaProfiles", "VcaProfile", "VcaSod", "VcaPlugin", "VcaReferenceImage", "AudioAnalytics", "HumanTemperature");
                        // camera.txt reports one video input, so VcaSod starts its real load (SOD configuration) and is not a locked line.
                        Assert.IsType<Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA.VcaSod>(page.GetControlByCID("/Main_Operation/vca/VcaSod"));
                    });
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        [Fact]
        public async Task TheVcaPageIsOfferedToACameraAndNotToADecoder()
        {
            // device.txt alone is a decoder (no video input); its VCA page built VcaProfile on no camera (crash handler).
            foreach (var (data, offered) in new[] { (Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "device.txt"), false), (Camera, true) })
            {
                using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", data }))
                {
                    var device = await Connect(standIn);
                    try
                    {
                        // The pages the tab control makes tabs of (LogicDynTabControl.CreateTabPages).
                        var preLoader = new Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util.PreLoader();
                        var resourceView = new LineResourceView(CM_Resource.Devices, null, new IoTarget(new[] { device }));
                        preLoader.LoadMissingValues(resourceView.Targets, resourceView, ConfigXmlCollectionFactory.ConfigXmlCollection.GetConfigXml(device.GetHwSwKey()).ConfigXmlPages, () => { }, Sync);
                        Assert.Contains("/general", preLoader.VisiblePages.Keys);
                        Assert.Equal(offered, preLoader.VisiblePages.ContainsKey("/Main_Operation"));
                    }
                    finally
                    {
                        device.Dispose();
                    }
                }
            }
        }

        [Fact]
        public async Task F5ReadsTheVcaModeChangedOnTheDevice()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", Camera }))
            {
                // The VCA mode of line 1 (0A65) as another client sets it, through the stand-in's rcp.xml.
                void SetMode(int mode) => new System.Net.WebClient().DownloadString($"http://127.0.0.1:{standIn.HttpPort}/rcp.xml?command=0x0a65&type=T_OCTET&direction=WRITE&num=1&payload={mode}");
                SetMode(3);
                var device = await Connect(standIn);
                try
                {
                    RunOnUiThread(() =>
                    {
                        FormsDynTabPage page = OpenPage(device, "/Main_Operation");
                        IDynControl mode = page.GetControlByCID("/Main_Operation/vca/ViprocMode");
                        Pump(10000, () => mode.ValueString == "3");
                        Assert.Equal("3", mode.ValueString);
                        SetMode(5);
                        // F5 (ConfigViewBase.ReloadValues): the selected page loads its values again.
                        Load(page);
                        Pump(10000, () => mode.ValueString == "5");
                        Assert.Equal("5", mode.ValueString);
                    });
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        [Fact]
        public async Task AVcaProfileTheCameraLacksAnswersItsReaderWithAnError()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", Camera }))
            {
                var device = await Connect(standIn);
                try
                {
                    // camera.txt holds no VCA profile 2: the stand-in fails its read with an empty payload.
                    var answered = new TaskCompletionSource<ValueOptions>();
                    var target = new IoTarget(device);
                    new Britetec.VidosLite.ConfigManager.VcaTools.VcaProtocolManager(new LineResourceView(CM_Resource.Devices, null, target))
                        .LoadValue("vca:C006000000p2", new ValueOptions((id, val, vo) => answered.TrySetResult(vo)) { Sync = null }, target);
                    Assert.Same(answered.Task, await Task.WhenAny(answered.Task, Task.Delay(10000)));
                    Assert.True((await answered.Task).Error);
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        [Fact]
        public async Task TwoVcaProfilesLoadedTogetherAreEachAnsweredWithTheirOwnConfiguration()
        {
            // camera.txt holds profile 1's VCA block (0802: 8 zero bytes); profile 2 gets one with id 2.
            string profile2 = Path.Combine(Path.GetTempPath(), "vca2_" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(profile2, "vca 1 00000002 0802 0000000200000000\n");
            try
            {
                using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", Camera + "," + profile2 }))
                {
                    var device = await Connect(standIn);
                    try
                    {
                        // The second load is asked before the first one's reply arrives.
                        var answers = new[] { new TaskCompletionSource<object>(), new TaskCompletionSource<object>() };
                        var target = new IoTarget(device);
                        var vca = new Britetec.VidosLite.ConfigManager.VcaTools.VcaProtocolManager(new LineResourceView(CM_Resource.Devices, null, target));
                        for (int i = 0; i < 2; i++)
                        {
                            var answer = answers[i];
                            vca.LoadValue("vca:B000000000p" + (i + 1), new ValueOptions((id, val, vo) => answer.TrySetResult(val)) { Sync = null }, target);
                        }
                        Task all = Task.WhenAll(answers[0].Task, answers[1].Task);
                        Assert.Same(all, await Task.WhenAny(all, Task.Delay(10000)));
                        Assert.Equal(new byte[8], await answers[0].Task);
                        Assert.Equal(new byte[] { 0, 0, 0, 2, 0, 0, 0, 0 }, await answers[1].Task);
                    }
                    finally
                    {
                        device.Dispose();
                    }
                }
            }
            finally
            {
                File.Delete(profile2);
            }
        }

        [Fact]
        public async Task TheImageAndEncodingPageIsPlaced()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", Camera }))
            {
                var device = await Connect(standIn);
                try
                {
                    RunOnUiThread(() =>
                    {
                        FormsDynTabPage page = OpenPage(device, "/encoding");
                        AssertPlaced(page, "/encoding/streams/", "EncoderStreams", "EncoderProfile", "ProfileComboBox", "VideoInputFormat", "DynVideoInputFormat", "JpegStreamSetup");
                        AssertPlaced(page, "/encoding/masks/", "PrivacyMasks", "VirtualMasks", "PolygonEditor", "RegionEditor");
                        AssertPlaced(page, "/encoding/location/", "CameraLocation", "Positioning", "DisplayStamping");
                        Assert.Equal(ControlState.Loaded, page.GetControlByCID("/encoding/streams/EncoderStreams").State);
                        // camera.txt: stream 1 on profile 1, stream 2 on profile 4 (0AD2), profile 1's name (0602)
                        IDynControl profile = page.GetControlByCID("/encoding/streams/Stream1Profile");
                        Pump(30000, () => profile.ValueString == "1");
                        Assert.Equal("1", profile.ValueString);
                        Assert.Equal("4", page.GetControlByCID("/encoding/streams/Stream2Profile").ValueString);
                        Assert.Equal("HD Image Optimized", page.GetControlByCID("/encoding/streams/1/Name").ValueString);
                    });
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        [Fact]
        public async Task TheStreamModesOfACameraBeforeFirmware450AreLoadedAndChanged()
        {
            // Firmware 4.40: the stream modes offer the fixed modes of that firmware and show the base operation mode
            // (0AD3: stream 1 mode 1, stream 2 mode 2); a mode picked for stream 2 is kept. Before 5.80 the load also
            // reads the GOP structure (0A94) of the encoder profiles in use (1 and 4).
            string old = Path.Combine(Path.GetTempPath(), "fw440_" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(old, "002F1030 0 00000440\n0A940130 1 0\n0A940130 4 0\n");
            try
            {
                using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", Camera + "," + old }))
                {
                    var device = await Connect(standIn);
                    try
                    {
                        RunOnUiThread(() =>
                        {
                            FormsDynTabPage page = OpenPage(device, "/encoding");
                            IDynControl streams = page.GetControlByCID("/encoding/streams/EncoderStreams");
                            IDynControl mode = page.GetControlByCID("/encoding/streams/Stream2Mode");
                            Pump(10000, () => streams.State == ControlState.Loaded && mode.ValueString == "2");
                            Assert.Equal("1", page.GetControlByCID("/encoding/streams/Stream1Mode").ValueString);
                            Assert.Equal("2", mode.ValueString);
                            Assert.Equal(EncoderStreamsControlManager.VALMAP_OPERATION_MODE, mode.Get("valuemap").ToString());
                            ((ComboBox)mode.Control).SelectedIndex = 1;
                            Assert.Equal("3", mode.ValueString);
                        });
                    }
                    finally
                    {
                        device.Dispose();
                    }
                }
            }
            finally
            {
                File.Delete(old);
            }
        }

        [Fact]
        public async Task TheResolutionsOfASingleOldCameraWithoutCapabilityListFollowItsInputFormat()
        {
            // The camera with firmware 6.10, without capability list (no FF10) and with its streams' current profiles
            // (0AD4): no profile resolution options are read before 6.50, so stream 1's resolutions follow the input
            // format (0504: 7, so CIF and 4CIF), also for one such camera alone.
            string old = Path.Combine(Path.GetTempPath(), "old_" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(old, Camera.Split(',').SelectMany(File.ReadAllLines).Where(l => !l.StartsWith("FF100C30")).Concat(new[] { "0AD40C30 1 00000001 00000004" }));
            try
            {
                using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", old }))
                {
                    var device = await Connect(standIn);
                    try
                    {
                        RunOnUiThread(() =>
                        {
                            FormsDynTabPage page = OpenGroup(device, "<EncoderStreamsControlManager id=\"EncoderStreams\"/>"
                                + "<combobox id=\"cm:EncoderStreams:1.value\" cid=\"Mode\" valuemap=\"cm:EncoderStreams:1.valueMap\">Mode</combobox>"
                                + "<combobox id=\"cm:EncoderStreams:1.frameRate\" cid=\"FrameRate\" valuemap=\"cm:EncoderStreams:1.frameRateValueMap\">Frame rate</combobox>"
                                + "<combobox id=\"cm:EncoderStreams:1.resolution\" cid=\"Resolution\" valuemap=\"cm:EncoderStreams:1.resolutionValueMap\">Resolution</combobox>");
                            IDynControl resolution = page.GetControlByCID("/p/g/Resolution");
                            Pump(10000, () => resolution.Get("valuemap")?.ToString() == "1=CIF|3=4CIF/D1");
                            Assert.Equal("1=CIF|3=4CIF/D1", resolution.Get("valuemap")?.ToString());
                        });
                    }
                    finally
                    {
                        device.Dispose();
                    }
                }
            }
            finally
            {
                File.Delete(old);
            }
        }

        [Fact]
        public async Task ASecondEncoderProfileShowsTheProfileNamesItsMasterRead()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", Camera }))
            {
                var device = await Connect(standIn);
                try
                {
                    RunOnUiThread(() =>
                    {
                        // The slave (key Master) reads nothing itself: its profile list takes the names the master read (0602).
                        FormsDynTabPage page = OpenGroup(device, "<encoderprofile id=\"EncoderProfile\"/><encoderprofile id=\"cm:EncoderProfile:Master\" cid=\"Slave\"/>"
                            + "<textbox id=\"cm:Slave:Name\" cid=\"1/Name\">Profile name</textbox>"
                            + "<combobox id=\"cm:Slave:Profiles\" cid=\"Profiles\" valuemap=\"cm:Slave:profilesVM\">Profiles</combobox>");
                        IDynControl profiles = page.GetControlByCID("/p/g/Profiles");
                        Pump(10000, () => profiles.Get("valuemap")?.ToString().StartsWith("1=HD Image Optimized|") == true);
                        Assert.StartsWith("1=HD Image Optimized|2=HD Balanced|", profiles.Get("valuemap")?.ToString());
                    });
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        [Fact]
        public async Task TheReloadedEncodingPageLoadsOneMaskSnapshotAtATime()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", Camera }))
            {
                var device = await Connect(standIn);
                try
                {
                    RunOnUiThread(() =>
                    {
                        // Each load (F5) activates the privacy mask page again, which starts its snapshot chain (the next
                        // picture is asked for when one comes in); chains left running beside it filled the window's
                        // thread with pictures until the page no longer repainted.
                        FormsDynTabPage page = OpenPage(device, "/encoding");
                        IDynControl masks = page.GetControlByCID("/encoding/masks/PrivacyMasks");
                        var loader = Field<Britetec.VidosLite.ConfigManager.Net.WebImageLoader>(((IPrivacyMaskDynControl)masks).Pages.Values.Single(), "m_imageLoader");
                        Load(page);
                        int chains = 0;
                        page.Sync.Invoke(new Action(() =>
                        {
                            // On the page's thread: the chains run, then the frozen page takes the one picture each
                            // chain still waits for and asks for no more.
                            Pump(1000, () => false);
                            masks.Freeze(true);
                            int before = loader.ImageCount;
                            Pump(2000, () => false);
                            chains = loader.ImageCount - before;
                        }), null);
                        Assert.Equal(1, chains);
                    });
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        [Fact]
        public async Task TheProfileBoxLocksTheActiveVcaProfileOfTheCamera()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", Camera }))
            {
                var device = await Connect(standIn);
                try
                {
                    RunOnUiThread(() =>
                    {
                        // The profile box reads line 1's active VCA profile (CH_VCA_ACTIVE_PROFILE, a T_DWORD that
                        // ProfileLock casts to UInt64) and locks it: camera.txt's profile 1, held by this program.
                        OpenPage(device, "/encoding");
                        var camera = (Camera)device.Camera[1];
                        Pump(10000, () => camera.Lock.State == Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA.LockState.LockedByMe);
                        Assert.Equal(Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA.LockState.LockedByMe, camera.Lock.State);
                        Assert.Equal(1, camera.Lock.CurrentProfile);
                    });
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        [Fact]
        public async Task TheDecoderPageShowsTheExtendedConfigurationOfTheStandIn()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = await Connect(standIn);
                try
                {
                    RunOnUiThread(() =>
                    {
                        FormsDynTabPage page = OpenPage(device, "/decoders");
                        // device.txt: write protection on (0), encryption off, USB on
                        Assert.Equal("True", page.GetControlByCID("/decoders/extconf/SSDWriteProtectionMode").ValueString);
                        Assert.Equal("False", page.GetControlByCID("/decoders/extconf/SSDEncryptionMode").ValueString);
                        Assert.Equal("True", page.GetControlByCID("/decoders/extconf/USBMode").ValueString);
                        AssertPlaced(page, "/decoders/monitorwall/", "MonitorSwapping", "TranscoderSetup", "KbdConfigSalvo", "CameraList");
                        AssertPlaced(page, "/decoders/ipmatrix/", "IpMatrixDecoder", "IpMatrixCamera", "IpMatrixSalvo", "IpMatrixInitialization");
                        AssertPlaced(page, "/decoders/banners/", "BannerBanners", "BannerSalvo", "BannerSalvoAssignment");
                    });
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        [Fact]
        public async Task LoadingTheDecoderPageWritesNothing()
        {
            // The keyboard salvo reads its tour and camera tables (0A3E, 0A31): typed as writes, each load wrote them empty.
            TextWriter console = Console.Out;
            var printed = new StringWriter();
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = await Connect(standIn);
                try
                {
                    Console.SetOut(printed);
                    RunOnUiThread(() =>
                    {
                        OpenPage(device, "/decoders");
                        Pump(10000, () => printed.ToString().Contains("num 32"));
                    });
                }
                finally
                {
                    Console.SetOut(console);
                    device.Dispose();
                }
            }
            Assert.Contains("no value for 0A310C30 num 32", printed.ToString());
            Assert.DoesNotContain("set ", printed.ToString());
        }

        [Fact]
        public async Task TurningOffTheSsdWriteProtectionIsSavedAndReadBack()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = await Connect(standIn);
                try
                {
                    RunOnUiThread(() =>
                    {
                        FormsDynTabPage page = OpenPage(device, "/decoders");
                        IDynControl protection = page.GetControlByCID("/decoders/extconf/SSDWriteProtectionMode");
                        IDynControl status = page.GetControlByCID("/decoders/extconf/StatusLabel");
                        // The change asks "Do you want to change ...?" once and saves at once when answered Yes.
                        int asked = 0;
                        var yes = new System.Windows.Forms.Timer { Interval = 200 };
                        yes.Tick += (o, e) => Application.OpenForms.Cast<Form>().Where(f => f is MessageIxdalinDialog && f.DialogResult != DialogResult.Yes).ToList().ForEach(f => { asked++; f.DialogResult = DialogResult.Yes; });
                        yes.Start();
                        ((CheckBox)protection.Control).Checked = false;
                        Pump(5000, () => status.ValueString == "Device(s) rebooting...");
                        Assert.Equal("Device(s) rebooting...", status.ValueString);
                        Load(page);
                        yes.Stop();
                        Assert.Equal("False", page.GetControlByCID("/decoders/extconf/SSDWriteProtectionMode").ValueString);
                        Assert.Equal(1, asked);
                    });
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        [Fact]
        public void TheCalibrationPageShowsItsRequirementsWhereTheEngineLibraryIsMissing()
        {
            // The native calibration engine is not here (as wherever it is missing): the control's handle, its state
            // timer and its load go on and show the requirements text instead of ending the program.
            RunOnUiThread(() =>
            {
                var calibration = new Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA.CameraCalibration();
                using (var form = new Form())
                {
                    form.Controls.Add(calibration.Control);
                    form.Show();
                    Assert.False(Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA.CameraCalibration.IsSupported());
                    calibration.GetType().GetMethod("OnStateUpdateTimer_Tick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(calibration, new object[] { null, EventArgs.Empty });
                    calibration.LoadValues();
                    Assert.Contains("Graphics card not supported", calibration.Control.Controls.OfType<RichTextBox>().Single().Text);
                }
                calibration.Dispose();
            });
        }

        [Fact]
        public async Task TheStorageManagerMakesTheSecondRecordingForItsType()
        {
            // A storage page with the type of recording 2 (type2) but no Recording/2 group: the storage manager makes
            // the second recording for it when it loads (it took the second of one recording and failed, and with it the
            // page group's tabs, so the recording page was not shown).
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = await Connect(standIn);
                try
                {
                    ConfigXml configXml = ConfigXmlCollectionFactory.ConfigXmlCollection.GetConfigXml(device.GetHwSwKey());
                    var xml = new System.Xml.XmlDocument();
                    // The storage page of the program with the type of recording 2 beside that of recording 1.
                    xml.LoadXml(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "conf", "DeviceConfig", "pages", "storage.xml"))
                        .Replace("<combobox id=\"cm:sm:type1\" cid=\"type1\">Type</combobox>", "<combobox id=\"cm:sm:type1\" cid=\"type1\">Type</combobox><combobox id=\"cm:sm:type2\" cid=\"type2\">Type</combobox>"));
                    // The page is made from the XML as the page files are (ConfigXmlCollection.CreatePage).
                    var xmlPage = (ConfigXmlPage)typeof(ConfigXmlCollection).GetMethod("CreatePage", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(ConfigXmlCollectionFactory.ConfigXmlCollection, new object[] { configXml, xml.DocumentElement.SelectSingleNode("page"), new System.Collections.Generic.Dictionary<string, string>() });
                    var resourceView = new LineResourceView(CM_Resource.Devices, null, new IoTarget(device));
                    var page = new WebDynTabPage(new LogicDynTabControl(resourceView, null), xmlPage, configXml.ConfigXmlPageGroups, Sync);
                    page.CreatePage();
                    IDynControl manager = page.GetControlByCID("/storage/manager/sm");
                    manager.Freeze(false);
                    manager.LoadValues();
                    Assert.Equal(2, ((System.Array)manager.GetType().GetField("Recordings", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager)).Length);
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        private class DeviceSystemConfig : Britetec.VidosLite.ConfigManager.SystemConfig.SystemConfig
        {
            private readonly IDevice m_device;
            public DeviceSystemConfig(IDevice device) : base(null) { m_device = device; }
            public override IDevice Device => m_device;
        }

        private class SystemView : SystemDeviceResourceView
        {
            public Britetec.VidosLite.ConfigManager.SystemConfig.ISystemConfig Config;
            public override Britetec.VidosLite.ConfigManager.SystemConfig.ISystemConfig CurrentISystemConfig => Config;
        }

        [Fact]
        public async Task AStartedLunFormatSendsTheSpanSizeAndForcedFlag()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = await Connect(standIn);
                var formatting = new Ixdalin.StoreManagerUI.Storage.LunFormatting(new SystemView { Config = new DeviceSystemConfig(device) }, null);
                try
                {
                    var lun = new LunItem("127.0.0.1", "1", "2", "");
                    formatting.StartFormating(new LunConfigTask { ip = "127.0.0.1", iscisId = "1", lunId = "2", format = true, view = lun });
                    // The stand-in keeps the written request; a read on the same connection comes after the write.
                    var read = new TaskCompletionSource<byte[]>();
                    device.Client.sendRequest(5000, (Britetec.RcpPlus.OpCode)0x09E60C30, 0, 0, (o, hdr, payload) =>
                    {
                        var bytes = new byte[payload.available()];
                        payload.read(bytes, 0, bytes.Length);
                        read.TrySetResult(bytes);
                    }, null);
                    byte[] sent = await read.Task;
                    Assert.Equal(new byte[] { 1, 2, 0x75, 0x30, 0, 0, 0x03, 0xE8 }, sent.Skip(4).ToArray());
                }
                finally
                {
                    formatting.Shutdown();
                    device.Dispose();
                }
            }
        }

        [Fact]
        public void ATargetWithARepeatedElementIsPutInOrder()
        {
            var xml = new System.Xml.XmlDocument();
            xml.LoadXml("<Target><Format>MP4</Format><Entry>a</Entry><Storage>s</Storage><Entry>b</Entry></Target>");
            Britetec.VidosLite.ConfigManager.Onvif.OnvifTools.OrderNodes(xml.DocumentElement, new[] { "Storage", "Format", "Entry" });
            Assert.Equal("<Target><Storage>s</Storage><Format>MP4</Format><Entry>a</Entry><Entry>b</Entry></Target>", xml.DocumentElement.OuterXml);
        }

        [Fact]
        public void AStorageAccountWithALongNonAsciiNameKeepsItsUserName()
        {
            var account = new ConfAccountSettings(new byte[264], 0) { Name = new string('\u00e4', 20), UserName = "admin" };
            var stored = new ConfAccountSettings(account.GetByteArr(), 0);
            Assert.Equal("admin", stored.UserName);
            Assert.Equal(new string('\u00e4', 16), stored.Name);
        }
#endif
    }
}
