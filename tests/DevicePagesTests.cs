using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
#if DYNLAYOUT_IN_BUILD
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.GridView;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using StandIn = DeviceStandIn.Device;
#endif

namespace ConfigManager.Tests
{
    /// <summary>
    /// The device pages of the settings topics (conf/DeviceConfig/pages): each page opens on the device stand-in,
    /// shows its value, and a changed value is saved and read back.
    /// </summary>
    public class DevicePagesTests
    {
#if DYNLAYOUT_IN_BUILD
        private static readonly Sanford.Threading.DelegateQueue Sync = new Sanford.Threading.DelegateQueue();

        static DevicePagesTests()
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

        /// <summary>
        /// Loads the page, sets the control to a new value and saves, loads again and gives the control's value before
        /// and after. The pages hold controls whose load waits for what the stand-in lacks (storage, video), so each
        /// step waits for the control's value rather than for the whole page, at most 30 s.
        /// </summary>
        private static async Task<(string before, string after)> ChangeAndReadBack(string pageId, string cid, string value, string newValue)
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
                try
                {
                    await device.Connect();
                    ConfigXml configXml = ConfigXmlCollectionFactory.ConfigXmlCollection.GetConfigXml(device.GetHwSwKey());
                    var resourceView = new LineResourceView(CM_Resource.Devices, null, new IoTarget(device));
                    var page = new WebDynTabPage(new LogicDynTabControl(resourceView, null), configXml.ConfigXmlPages.Single(p => p.ID == pageId), configXml.ConfigXmlPageGroups, Sync);
                    page.CreatePage();
                    page.Freeze(false);
                    IDynControl control = page.GetControlByCID(cid);
                    Assert.NotNull(control);
                    page.LoadValues(_ => { });
                    string before = await Value(control, v => v == value);
                    control.GuiValue = newValue;
                    control.IsValueChanged = true;
                    var saved = new TaskCompletionSource<bool>();
                    page.SaveValues(_ => saved.TrySetResult(true));
                    await Task.WhenAny(saved.Task, Task.Delay(5000));
                    control.Reset();
                    page.LoadValues(_ => { });
                    return (before, await Value(control, v => v == newValue));
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        private static async Task<string> Value(IDynControl control, Func<string, bool> ready)
        {
            for (int i = 0; i < 300 && !ready(control.ValueString ?? ""); i++)
                await Task.Delay(100);
            return control.ValueString;
        }

        /// <summary>The stand-in's values of a data set (files beside the tests, loaded in turn).</summary>
        private static string Data(params string[] files)
        {
            return string.Join(",", files.Select(f => System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f)));
        }

        /// <summary>
        /// Builds the page for the device on a window's page (FormsDynTabPage) on a UI thread of its own, loads it and
        /// runs <paramref name="check"/> there while the thread pumps its messages.
        /// </summary>
        private static void OnFormsPage(RcppDevice device, string pageId, Action<FormsDynTabPage, Action<int>> check)
        {
            Exception error = null;
            var thread = new System.Threading.Thread(() =>
            {
                try
                {
                    ConfigXml configXml = ConfigXmlCollectionFactory.ConfigXmlCollection.GetConfigXml(device.GetHwSwKey());
                    var resourceView = new LineResourceView(CM_Resource.Devices, null, new IoTarget(device));
                    var page = new FormsDynTabPage(new LogicDynTabControl(resourceView, null), configXml.ConfigXmlPages.Single(p => p.ID == pageId), configXml.ConfigXmlPageGroups, new System.Drawing.Size(1200, 900));
                    page.CreatePage();
                    page.Freeze(false);
                    page.LoadValues(_ => { });
                    check(page, milliseconds =>
                    {
                        var watch = System.Diagnostics.Stopwatch.StartNew();
                        while (watch.ElapsedMilliseconds < milliseconds)
                        {
                            System.Windows.Forms.Application.DoEvents();
                            System.Threading.Thread.Sleep(10);
                        }
                    });
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(60000));
            Assert.Null(error);
        }

        [Fact]
        public async Task TheBiComValueOfThePtzPageIsReadFromTheDeviceAndAChangeIsWrittenThroughBiCom()
        {
            var (before, after) = await ChangeAndReadBack("ptz", "/ptz/bicom/IlluminatorSetup", "3", "5");
            Assert.Equal("3", before);
            Assert.Equal("5", after);
        }

        /// <summary>
        /// The pre-position mapping reads its ten rows over BiCom; each read is answered once, with its value, so the
        /// rows show the stand-in's functions (a load answered first without a value left the rows empty).
        /// </summary>
        [Fact]
        public async Task ThePrePositionMappingShowsTheRowsOfTheDevice()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
                try
                {
                    await device.Connect();
                    ConfigXml configXml = ConfigXmlCollectionFactory.ConfigXmlCollection.GetConfigXml(device.GetHwSwKey());
                    var resourceView = new LineResourceView(CM_Resource.Devices, null, new IoTarget(device));
                    var page = new WebDynTabPage(new LogicDynTabControl(resourceView, null), configXml.ConfigXmlPages.Single(p => p.ID == "ptz"), configXml.ConfigXmlPageGroups, Sync);
                    page.CreatePage();
                    IDynControl mapping = page.GetControlByCID("/ptz/ppmapping/ppm");
                    mapping.Freeze(false);
                    mapping.LoadValues();
                    Assert.Equal("3", await Value(page.GetControlByCID("/ptz/ppmapping/Function2"), v => v == "3"));
                    Assert.Equal("2", page.GetControlByCID("/ptz/ppmapping/PrePosition2").ValueString);
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        /// <summary>
        /// Pre-positions and tours on a window's page (FormsDynTabPage) of the PTZ dome: the list names the dome's
        /// pre-positions by their titles (every title counted as empty, as a culture-aware StartsWith("\0") is true for
        /// any text). Locked and unlocked at once, as on a first load before the dome's BiCom properties and its reload,
        /// the cover is shown and hidden in one batch and the control goes back into its group (under Mono it stayed in
        /// the hidden cover, so the group showed only its header).
        /// </summary>
        [Fact]
        public async Task ThePrePositionsListShowsInItsGroupWithTheTitlesOfTheDome()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", Data("device.txt", "camera.txt", "ptzcamera.txt") }))
            {
                var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
                try
                {
                    await device.Connect();
                    // The dome's BiCom properties are there once a BiCom value came in (on the page, the BiCom group's).
                    device.ReadBiComValue("bicom:0004041201us", new ValueOptions { Sync = Sync });
                    for (int i = 0; i < 100 && !device.Capabilities.TryGetBiCom(out _); i++)
                        await Task.Delay(100);
                    System.Windows.Forms.Control control = null;
                    string[] items = null;
                    OnFormsPage(device, "ptz", (page, pump) =>
                    {
                        IDynControl tours = page.GetControlByCID("/ptz/tours/PrepositionsAndTours");
                        control = tours.Control;
                        var list = (System.Windows.Forms.ListBox)control.Controls["m_listBoxPrepositions"];
                        for (int i = 0; i < 200 && list.Items.Count < 2; i++)
                            pump(100);
                        items = list.Items.Cast<object>().Select(o => o.ToString()).ToArray();
                        tours.LockControl("locked");
                        tours.ClearStatus();
                        // the cover shows and hides in its next batch (500 ms)
                        pump(2000);
                    });
                    Assert.Equal(new[] { "1)\t*Home", "2)\t #Gate" }, items);
                    Assert.IsType<FormsDynGroupBoxControl>(control.Parent);
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        /// <summary>
        /// The alarm inputs and alarm outputs groups of the PTZ page hold their own controls (both were built as alarm
        /// rules, so the page showed the alarm rules three times).
        /// </summary>
        [Fact]
        public async Task TheAlarmInputsAndOutputsOfThePtzPageAreTheirOwnControls()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
                try
                {
                    await device.Connect();
                    Type inputs = null, outputs = null;
                    OnFormsPage(device, "ptz", (page, pump) =>
                    {
                        inputs = page.GetControlByCID("/ptz/g4adalarminputs/AlarmInputs")?.GetType();
                        outputs = page.GetControlByCID("/ptz/g4adalarmoutputs/AlarmOutputs")?.GetType();
                    });
                    Assert.Equal(typeof(Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.G4adAlarmInputs), inputs);
                    Assert.Equal(typeof(Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.G4adAlarmOutputs), outputs);
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        /// <summary>
        /// The alarm controls of the PTZ page load while the target list holds no device (the load took the BiCom
        /// properties, or the capabilities, of the first device of the empty list).
        /// </summary>
        [Fact]
        public async Task ThePtzAlarmControlsLoadWithoutATargetDevice()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
                try
                {
                    await device.Connect();
                    OnFormsPage(device, "ptz", (page, pump) =>
                    {
                        IDynControl inputs = page.GetControlByCID("/ptz/g4adalarminputs/AlarmInputs");
                        inputs.Info.IDynParentControl.IResourceView.Targets.Devices = new IDevice[0];
                        inputs.LoadValues();
                        page.GetControlByCID("/ptz/g4adalarmoutputs/AlarmOutputs").LoadValues();
                    });
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        [Fact]
        public async Task TheAlarmActionNameIsReadAndWritten()
        {
            var (before, after) = await ChangeAndReadBack("alarms", "/alarms/vrm/Name", "Door alarm", "Gate alarm");
            Assert.Equal("Door alarm", before);
            Assert.Equal("Gate alarm", after);
        }

        /// <summary>
        /// The audio alarm's chart shows the trigger levels the device holds (0x10 in each band): the load ticked each
        /// band's box, which gave it the default level of a box the user ticks (50), and every save wrote that.
        /// </summary>
        [Fact]
        public async Task TheAudioAlarmShowsTheTriggerLevelsOfTheDevice()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
                try
                {
                    await device.Connect();
                    byte[] levels = null;
                    OnFormsPage(device, "alarms", (page, pump) =>
                    {
                        var alarm = (AudioAlarm)page.GetControlByCID("/alarms/audioalarm/aa");
                        for (int i = 0; i < 200 && alarm.State != ControlState.Loaded; i++)
                            pump(100);
                        levels = alarm.DControl.EqualizerTrigger.Items.Select(item => item.Value).ToArray();
                    });
                    Assert.Equal(Enumerable.Repeat((byte)0x10, 14), levels);
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        /// <summary>
        /// The alarm task script's e-mail section: its SMTP port is read from the device's script and a change is
        /// written into the script (whose save waits for the device's compile result) and read back.
        /// </summary>
        [Fact]
        public async Task TheAlarmTaskScriptsMailPortIsReadAndWrittenInTheScript()
        {
            var (before, after) = await ChangeAndReadBack("alarms", "/alarms/script/MailPort", "25", "587");
            Assert.Equal("25", before);
            Assert.Equal("587", after);
        }

        /// <summary>
        /// The relay section of the alarm task script: relay 1 set to remote idle and relay 2 set to follow its motion
        /// are both written, in whichever order the save takes the two controls (remote idle cleared the whole section,
        /// so a relay rule written before it in the same save was lost).
        /// </summary>
        [Fact]
        public async Task ARelaySetToRemoteIdleKeepsTheRuleOfAnotherRelayInTheScript()
        {
            string dir = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "relais-" + Guid.NewGuid().ToString("N"))).FullName;
            System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "relais.xml"), "<config match=\"^hw\"><page name=\"Relays\" id=\"relais\" pgroup=\"Alarm\"><group name=\"Relays\" id=\"r\">"
                + "<boolenginescript cid=\"Script\"/><combobox id=\"cm:Script:relais.OperationMode[1].Idle\" cid=\"Idle1\" valuemap=\"open=Open|remote=Remote\">Idle</combobox>"
                + "<combobox id=\"cm:Script:relais.OperationMode[2].High\" cid=\"High2\" valuemap=\"0=Off|1=On\">High</combobox>"
                + "<combobox id=\"cm:Script:relais.$RelayFollows[2]\" cid=\"Follows2\" valuemap=\"0=Off|3=Motion\">Follows</combobox>"
                + "<textbox id=\"cm:Script:$SourceCode\" cid=\"SourceCode\" multiline=\"true\">Script</textbox></group></page></config>");
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
                try
                {
                    await device.Connect();
                    ConfigXml configXml = new ConfigXmlCollection(new[] { dir }).GetConfigXml(device.GetHwSwKey());
                    var page = new WebDynTabPage(new LogicDynTabControl(new LineResourceView(CM_Resource.Devices, null, new IoTarget(device)), null), configXml.ConfigXmlPages.Single(), configXml.ConfigXmlPageGroups, Sync);
                    page.CreatePage();
                    page.Freeze(false);
                    // The relay section is marked for saving by the change events, which a control sends only once loaded.
                    var loaded = new TaskCompletionSource<bool>();
                    page.LoadValues(_ => loaded.TrySetResult(true));
                    await Task.WhenAny(loaded.Task, Task.Delay(5000));
                    IDynControl idle = page.GetControlByCID("/relais/r/Idle1"), follows = page.GetControlByCID("/relais/r/Follows2");
                    Assert.Equal("open", await Value(idle, v => v == "open"));
                    await Value(follows, v => v == "0");
                    idle.GuiValue = "remote";
                    idle.IsValueChanged = true;
                    follows.GuiValue = "3";
                    follows.IsValueChanged = true;
                    var saved = new TaskCompletionSource<bool>();
                    page.SaveValues(_ => saved.TrySetResult(true));
                    await Task.WhenAny(saved.Task, Task.Delay(5000));
                    IDynControl source = page.GetControlByCID("/relais/r/SourceCode");
                    source.Reset();
                    page.LoadValues(_ => { });
                    Assert.Contains("Relay(2):=Motion(2);", await Value(source, v => v.Contains("Motion(2)")));
                }
                finally
                {
                    device.Dispose();
                    System.IO.Directory.Delete(dir, true);
                }
            }
        }

        /// <summary>
        /// The alarm task script as written (version 3: sections, checksum line, then the user's own lines) reads back with a
        /// valid checksum and writes back as it was: a word of a trailing comment holding "if" is no statement, and an
        /// assignment keeps its value.
        /// </summary>
        [Fact]
        public void AWrittenAlarmTaskScriptReadsBackWithAValidChecksumAndWritesBackAsItWas()
        {
            var script = new Britetec.VidosLite.ConfigManager.BoolEngineScript.BesManager(3);
            script.Parse("//{{relais_start\r\nRelay(1):=Motion(1); // notify\r\nif(Input(1)) then Relay(2):=true;\r\n//}}relais_end\r\nx := 1;\r\n");
            string written = script.GetSourceCode();
            var read = new Britetec.VidosLite.ConfigManager.BoolEngineScript.BesManager(3);
            read.Parse(written);
            Assert.True(read.ChecksumOk, "checksum of the written script not valid");
            Assert.Equal(written, read.GetSourceCode());
        }

        /// <summary>
        /// The relay states of the camera (one relay output in its capability list) read each relay's state and name
        /// with the relay commands whose replies the control takes (rcpp:01C10030, rcpp:01091430).
        /// </summary>
        [Fact]
        public async Task TheRelayStatesShowTheRelayOfTheCamera()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", Data("device.txt", "camera.txt") }))
            {
                var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
                try
                {
                    await device.Connect();
                    string name = null;
                    bool error = true;
                    OnFormsPage(device, "alarms", (page, pump) =>
                    {
                        var relays = (FormsDynRelayStates)page.GetControlByCID("/alarms/relays/RelayStates");
                        for (int i = 0; i < 200 && relays.State != ControlState.Loaded; i++)
                            pump(100);
                        name = relays.Relays[1].Label.Text;
                        error = relays.ReadWriteError;
                    });
                    Assert.Equal("Door opener", name);
                    Assert.False(error);
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        /// <summary>
        /// The SNMP traps of the network page: the stand-in (firmware 6.10) hides the video alarm trap (01C2, on);
        /// switching the relay trap on writes the trap table back with the hidden video alarm trap still on.
        /// </summary>
        [Fact]
        public async Task TheSnmpTrapsAreWrittenWithTheHiddenVideoAlarmTrapKept()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
                try
                {
                    await device.Connect();
                    string shown = null;
                    OnFormsPage(device, "network", (page, pump) =>
                    {
                        IDynControl traps = page.GetControlByCID("/network/snmp/Traps");
                        for (int i = 0; i < 200 && traps.ValueString != "448"; i++)
                            pump(100);
                        shown = traps.ValueString;
                        traps.GuiValue = "448|449";
                        traps.IsValueChanged = true;
                        IDynControl manager = page.GetControlByCID("/network/snmp/traps");
                        manager.SaveValues();
                        for (int i = 0; i < 100 && manager.State != ControlState.Loaded; i++)
                            pump(100);
                    });
                    Assert.Equal("448", shown);
                    Assert.Equal(new byte[] { 0x01, 0xC0, 0, 1, 0x01, 0xC1, 0, 1, 0x01, 0xC2, 0, 1 }, await FirmwareTests.ReadStandIn(standIn, (Britetec.RcpPlus.OpCode)0x0A110C30, 0));
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        /// <summary>
        /// The SD card group of the network page on a camera (firmware 8.60) with a card in its one slot and the lifespan
        /// check off: the card's state row shows, its lifespan row shows only once the check is switched on. Only this
        /// control is loaded; the page's group holds the check box and the lifespan row of card 1.
        /// </summary>
        [Fact]
        public async Task TheSdCardLifespanRowFollowsTheLifespanCheck()
        {
            string card = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sdcard_" + Guid.NewGuid().ToString("N") + ".txt");
            // Firmware, storage list (one descriptor, type 0B: SD card inserted), slot count, system load (none), the
            // lifespan check (off), its alarm threshold and the card's lifespan status (size, maker, product).
            System.IO.File.WriteAllText(card, "002F1030 0 00000860\n09D40C30 0 00 00 00 0b\n0CB20830 0 1\n0CB50C30 0\n0C9C0030 0 0\n0C870130 0 80\n"
                + "0C5A0C30 1 ff00003b9a" + string.Concat(System.Text.Encoding.ASCII.GetBytes("SanDisk".PadRight(16, '\0') + "Industrial".PadRight(16, ' ')).Select(b => b.ToString("x2"))) + "\n");
            try
            {
                using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", Data("device.txt", "camera.txt") + "," + card }))
                {
                    var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
                    try
                    {
                        await device.Connect();
                        await Task.Yield();
                        ConfigXml configXml = ConfigXmlCollectionFactory.ConfigXmlCollection.GetConfigXml(device.GetHwSwKey());
                        // The network page with the check box and the lifespan row of card 1 in the SD card group.
                        var xml = new System.Xml.XmlDocument();
                        xml.LoadXml(System.IO.File.ReadAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "conf", "DeviceConfig", "pages", "network.xml"))
                            .Replace("<cmsdcardstatus cid=\"sd\"/>", "<cmsdcardstatus cid=\"sd\"/><checkbox id=\"cm:sd:LifespanCheck\" cid=\"LifespanCheck\">Lifespan check</checkbox><label id=\"cm:sd:Lifespan1\" cid=\"Lifespan1\">Lifespan</label>"));
                        var xmlPage = (ConfigXmlPage)typeof(ConfigXmlCollection).GetMethod("CreatePage", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                            .Invoke(ConfigXmlCollectionFactory.ConfigXmlCollection, new object[] { configXml, xml.DocumentElement.SelectSingleNode("page"), new System.Collections.Generic.Dictionary<string, string>() });
                        var page = new WebDynTabPage(new LogicDynTabControl(new LineResourceView(CM_Resource.Devices, null, new IoTarget(device)), null), xmlPage, configXml.ConfigXmlPageGroups, Sync);
                        page.CreatePage();
                        var manager = (Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.CmSDCardStatus)page.GetControlByCID("/network/sdcard/sd");
                        manager.Freeze(false);
                        manager.LoadValues();
                        for (int i = 0; i < 300 && manager.State != ControlState.Loaded; i++)
                            await Task.Delay(100);
                        Assert.Equal(ControlState.Loaded, manager.State);
                        IDynControl check = page.GetControlByCID("/network/sdcard/LifespanCheck"), lifespan = page.GetControlByCID("/network/sdcard/Lifespan1");
                        Assert.Equal("False", check.ValueString);
                        Assert.Equal("SanDisk", manager.GetSlave("Manufacturer1").ValueString);
                        Assert.True(manager.GetSlave("State1").Visible);
                        Assert.False(lifespan.Visible);
                        // Switching the check on shows the lifespan row.
                        check.GuiValue = "True";
                        check.IsValueChanged = true;
                        Assert.True(lifespan.Visible);
                    }
                    finally
                    {
                        device.Dispose();
                    }
                }
            }
            finally
            {
                System.IO.File.Delete(card);
            }
        }

        /// <summary>
        /// The storage manager of the storage page reads the recording's storage values (local address, management
        /// mode, media, storage list, span data, iSCSI authentication) and shows recording 1 as off, as the stand-in's
        /// storage list is empty. Only this control is loaded: the page's CHAP password needs an iSCSI device.
        /// </summary>
        [Fact]
        public async Task TheStorageManagerLoadsTheRecordingTargetOfTheDevice()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
                try
                {
                    await device.Connect();
                    ConfigXml configXml = ConfigXmlCollectionFactory.ConfigXmlCollection.GetConfigXml(device.GetHwSwKey());
                    var resourceView = new LineResourceView(CM_Resource.Devices, null, new IoTarget(device));
                    var page = new WebDynTabPage(new LogicDynTabControl(resourceView, null), configXml.ConfigXmlPages.Single(p => p.ID == "storage"), configXml.ConfigXmlPageGroups, Sync);
                    page.CreatePage();
                    IDynControl manager = page.GetControlByCID("/storage/manager/sm");
                    manager.Freeze(false);
                    manager.LoadValues();
                    for (int i = 0; i < 300 && manager.State != ControlState.Loaded; i++)
                        await Task.Delay(100);
                    Assert.Equal(ControlState.Loaded, manager.State);
                    Assert.Equal("0", page.GetControlByCID("/storage/manager/type1").ValueString);
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        /// <summary>
        /// A device that answers the span data reads of its recordings with an error fails the storage manager's load:
        /// it was loaded as a success, showing the targets as off, which a save would then have written to the device.
        /// </summary>
        [Fact]
        public async Task TheStorageManagerFailsItsLoadWhenTheSpanDataCannotBeRead()
        {
            string data = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllLines(data, System.IO.File.ReadAllLines(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "device.txt")).Where(l => !l.StartsWith("0A360C30")));
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", data }))
            {
                var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
                try
                {
                    await device.Connect();
                    ConfigXml configXml = ConfigXmlCollectionFactory.ConfigXmlCollection.GetConfigXml(device.GetHwSwKey());
                    var resourceView = new LineResourceView(CM_Resource.Devices, null, new IoTarget(device));
                    var page = new WebDynTabPage(new LogicDynTabControl(resourceView, null), configXml.ConfigXmlPages.Single(p => p.ID == "storage"), configXml.ConfigXmlPageGroups, Sync);
                    page.CreatePage();
                    IDynControl manager = page.GetControlByCID("/storage/manager/sm");
                    manager.Freeze(false);
                    manager.LoadValues();
                    for (int i = 0; i < 300 && manager.State == ControlState.Loading; i++)
                        await Task.Delay(100);
                    Assert.Equal(ControlState.Error, manager.State);
                }
                finally
                {
                    device.Dispose();
                    System.IO.File.Delete(data);
                }
            }
        }

        /// <summary>
        /// The ONVIF page's settings read and write the device service through the ONVIF device that the RCP+ device
        /// opens (RcppDevice.RequestAsync); the page itself needs the main window's config view (ONVIF events), so
        /// the host name is read and set here through that ONVIF device as the network interface settings do.
        /// </summary>
        [Fact]
        public async Task TheOnvifHostNameIsReadAndWrittenOverSoap()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
                try
                {
                    await device.Connect();
                    device.RequestAsync(new[] { new DeviceValueRequest("onvif:/Device/GetHostname", new ValueOptions { Sync = Sync }) });
                    OnvifDevice onvif = device.CreateOnvifDevice();
                    Assert.Equal("fakecam", await OnvifValue(onvif, "onvif:/Device/GetHostname/HostnameInformation/Name", "fakecam"));
                    Assert.Equal("FAKE0001", onvif.GetOnvifValue("onvif:/Device/GetDeviceInformation/SerialNumber"));

                    device.RequestAsync(new[] { new DeviceValueRequest("onvif:/Device/SetHostname", "<tds:Name>gatecam</tds:Name>", new ValueOptions { Sync = Sync }),
                        new DeviceValueRequest("onvif:/Device/GetHostname", new ValueOptions { Sync = Sync }) });
                    Assert.Equal("gatecam", await OnvifValue(onvif, "onvif:/Device/GetHostname/HostnameInformation/Name", "gatecam"));
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        /// <summary>
        /// The ONVIF page's users and recording jobs are read over SOAP from the stand-in's ONVIF device service; the
        /// answers name the ONVIF device they came from (vo.Device), which both controls read them from; a job's
        /// priority saved is read back.
        /// </summary>
        [Fact]
        public async Task TheOnvifPageShowsTheUsersAndRecordingJobsOfTheDeviceAndSavesAJob()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
                try
                {
                    await device.Connect();
                    ConfigXml configXml = ConfigXmlCollectionFactory.ConfigXmlCollection.GetConfigXml(device.GetHwSwKey());
                    var resourceView = new LineResourceView(CM_Resource.Devices, null, new IoTarget(device));
                    var page = new WebDynTabPage(new LogicDynTabControl(resourceView, null), configXml.ConfigXmlPages.Single(p => p.ID == "onvif"), configXml.ConfigXmlPageGroups, Sync);
                    page.CreatePage();
                    foreach (string cid in new[] { "/onvif/users/ou", "/onvif/recordingjobs/RecordingJobs" })
                    {
                        IDynControl manager = page.GetControlByCID(cid);
                        manager.Freeze(false);
                        manager.LoadValues();
                        for (int i = 0; i < 300 && manager.State != ControlState.Loaded; i++)
                            await Task.Delay(100);
                        Assert.Equal(ControlState.Loaded, manager.State);
                    }
                    Assert.Equal("service", page.GetControlByCID("/onvif/users/Name").ValueString);
                    Assert.Equal("rec_1", page.GetControlByCID("/onvif/recordingjobs/RecordingToken").ValueString);
                    Assert.Equal("Active", page.GetControlByCID("/onvif/recordingjobs/Mode").ValueString);

                    // A changed priority is saved per target device, whose job values are held under its ONVIF device.
                    IDynControl jobs = page.GetControlByCID("/onvif/recordingjobs/RecordingJobs"), priority = page.GetControlByCID("/onvif/recordingjobs/Priority");
                    priority.GuiValue = "5";
                    jobs.SaveValues();
                    await Task.Delay(2000);
                    priority.ValueString = "";
                    jobs.LoadValues();
                    for (int i = 0; i < 300 && jobs.State != ControlState.Loaded; i++)
                        await Task.Delay(100);
                    Assert.Equal("5", priority.ValueString);
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        /// <summary>
        /// A user's level changed with a password on the ONVIF page is saved (SetUser, a Set that the stand-in keeps in
        /// its GetUsers) and read back.
        /// </summary>
        [Fact]
        public async Task AnOnvifUsersLevelIsSavedAndReadBack()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
                try
                {
                    await device.Connect();
                    ConfigXml configXml = ConfigXmlCollectionFactory.ConfigXmlCollection.GetConfigXml(device.GetHwSwKey());
                    async Task<WebDynTabPage> Users()
                    {
                        var page = new WebDynTabPage(new LogicDynTabControl(new LineResourceView(CM_Resource.Devices, null, new IoTarget(device)), null),
                            configXml.ConfigXmlPages.Single(p => p.ID == "onvif"), configXml.ConfigXmlPageGroups, Sync);
                        page.CreatePage();
                        IDynControl users = page.GetControlByCID("/onvif/users/ou");
                        users.Freeze(false);
                        users.LoadValues();
                        for (int i = 0; i < 300 && users.State != ControlState.Loaded; i++)
                            await Task.Delay(100);
                        return page;
                    }
                    WebDynTabPage before = await Users();
                    IDynControl level = before.GetControlByCID("/onvif/users/UserLevel");
                    Assert.Equal("Administrator", level.ValueString);
                    level.GuiValue = "Operator";
                    level.IsValueChanged = true;
                    before.GetControlByCID("/onvif/users/Password").GuiValue = "Secret12";
                    IDynControl manager = before.GetControlByCID("/onvif/users/ou");
                    manager.SaveValues();
                    string after = null;
                    for (int i = 0; i < 50 && after != "Operator"; i++)
                    {
                        await Task.Delay(100);
                        after = (await Users()).GetControlByCID("/onvif/users/UserLevel").ValueString;
                    }
                    Assert.Equal("Operator", after);
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        /// <summary>
        /// Expert › Use as ONVIF makes the RCP+ device's ONVIF device the node's device: it is of the ONVIF family, so
        /// the context menu offers Use as RCPP for it, and the menu's check of a VRM-managed device passes it (it has
        /// no recording manager).
        /// </summary>
        [Fact]
        public void TheOnvifDeviceOfAnRcppDeviceIsOfTheOnvifFamilyAndNotManagedByAVrm()
        {
            var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url("rcpp://service:pw@127.0.0.1:1"));
            try
            {
                OnvifDevice onvif = device.CreateOnvifDevice();
                Assert.True(new IDevice[] { onvif }.HasFamily(DTPlatform.Onvif));
                Assert.False(new System.Collections.ArrayList { onvif }.DeviceIsManagedByVRM());
            }
            finally
            {
                device.Dispose();
            }
        }

        /// <summary>The file database of a recorder: registered under the recorder's address, as its server database is.</summary>
        private class RecorderDatabase : Britetec.VidosLite.ConfigManager.SystemConfig.SystemConfig
        {
            public RecorderDatabase(string file, string id) : base(file) { ID = id; }
        }

        /// <summary>
        /// The VRM user management loads the recorder's groups; loaded again while the recorder's database cannot be
        /// opened, it shows an error and does not take the emptied lists as loaded.
        /// </summary>
        [Fact]
        public void TheVrmUserManagementShowsAnErrorWhenItsDatabaseCannotBeReadAgain()
        {
            string dir = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "vrmusers-" + Guid.NewGuid().ToString("N"))).FullName;
            System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "vdb.xml"), "<system><devices></devices><users><group id=\"1\"><name>Operators</name><priority>2</priority><permissions>2</permissions></group></users></system>");
            // The file database asks the start's options when it writes; here they are those of a plain start.
            typeof(Britetec.VidosLite.ConfigManager.CommandLineOptions).Assembly.GetType("Britetec.VidosLite.ConfigManager.MainStartup").GetField("Options").SetValue(null, new Britetec.VidosLite.ConfigManager.CommandLineOptions());
            var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url("rcpp://service:pw@127.0.0.9:1"));
            var database = new RecorderDatabase(System.IO.Path.Combine(dir, "vdb.xml"), device.URL.ID);
            Britetec.VidosLite.ConfigManager.SystemConfig.SystemConfigCollection.Add(database);
            try
            {
                ConfigXml configXml = ConfigXmlCollectionFactory.ConfigXmlCollection.GetConfigXml("hwF0001300-sw00000610");
                var page = new FormsDynTabPage(new LogicDynTabControl(new LineResourceView(CM_Resource.Devices, null, new IoTarget(device)), null),
                    configXml.ConfigXmlPages.Single(p => p.ID == "users"), configXml.ConfigXmlPageGroups, new System.Drawing.Size(1200, 900));
                page.CreatePage();
                IDynControl users = page.GetControlByCID("/users/vrmusers/vrmusers");
                users.Freeze(false);
                users.LoadValues();
                Assert.Equal(ControlState.Loaded, users.State);

                // The folder of the database goes, so it cannot be opened again.
                database.Disconnect();
                System.IO.Directory.Delete(dir, true);
                users.LoadValues();
                Assert.True(users.ReadWriteError);
            }
            finally
            {
                Britetec.VidosLite.ConfigManager.SystemConfig.SystemConfigCollection.Remove(database, true);
                device.Dispose();
            }
        }

        private static async Task<string> OnvifValue(OnvifDevice onvif, string path, string value)
        {
            for (int i = 0; i < 300 && onvif.GetOnvifValue(path) != value; i++)
                await Task.Delay(100);
            return onvif.GetOnvifValue(path);
        }
#endif
    }
}
