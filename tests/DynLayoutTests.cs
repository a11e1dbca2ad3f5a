using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;
#if DYNLAYOUT_IN_BUILD
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.GridView;
using Britetec.VidosLite.ConfigManager.Logging;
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
    /// Settings pages built from the page files shipped in conf/ (DynLayout, ConfigXml) and the
    /// hook libraries DeviceConfig.dll and SystemConfig.dll beside the program.
    /// </summary>
    public class DynLayoutTests
    {
#if DYNLAYOUT_IN_BUILD
        private static readonly Sanford.Threading.DelegateQueue Sync = new Sanford.Threading.DelegateQueue();

        static DynLayoutTests()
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

        private static Task Run(Action<Action<LogicDynTabPage>> step)
        {
            var done = new TaskCompletionSource<bool>();
            step(p => done.TrySetResult(true));
            return done.Task;
        }

        [Fact]
        public async Task TheDevicePageOfTheStandInReadsAndWritesTheUnitName()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
                await device.Connect();
                ConfigXml configXml = ConfigXmlCollectionFactory.ConfigXmlCollection.GetConfigXml(device.GetHwSwKey());
                ConfigXmlPage general = configXml.ConfigXmlPages.Single(p => p.Name == "General");

                var resourceView = new LineResourceView(CM_Resource.Devices, null, new IoTarget(device));
                var page = new WebDynTabPage(new LogicDynTabControl(resourceView, null), general, configXml.ConfigXmlPageGroups, Sync);
                page.CreatePage();
                // A page starts frozen and loads nothing until it is activated (LogicDynTabPage.Activate).
                page.Freeze(false);
                await Run(page.LoadValues);
                IDynControl unitName = page.GetControlByCID("/general/ident/UnitName");
                Assert.Equal("FakeCam", unitName.ValueString);
                Assert.Equal("Camera 1", page.GetControlByCID("/general/ident/CameraName1").ValueString);
                Assert.Equal(device.MacAddress, page.GetControlByCID("/general/version/Mac").ValueString);

                unitName.GuiValue = "Entrance";
                unitName.IsValueChanged = true;
                await Run(page.SaveValues);
                await Run(page.LoadValues);
                Assert.Equal("Entrance", page.GetControlByCID("/general/ident/UnitName").ValueString);
                device.Dispose();
            }
        }

        /// <summary>
        /// Opens the named device page of the stand-in from the shipped page XML and loads it; waits until the
        /// given control shows the given value, 20 s at most (a page with controls that need a server or Windows
        /// may not report its whole load).
        /// </summary>
        private static async Task<LogicDynTabPage> OpenPage(RcppDevice device, string name, string cid, string value)
        {
            ConfigXml configXml = ConfigXmlCollectionFactory.ConfigXmlCollection.GetConfigXml(device.GetHwSwKey());
            var resourceView = new LineResourceView(CM_Resource.Devices, null, new IoTarget(device));
            var page = new WebDynTabPage(new LogicDynTabControl(resourceView, null), configXml.ConfigXmlPages.Single(p => p.Name == name), configXml.ConfigXmlPageGroups, Sync);
            page.CreatePage();
            page.Freeze(false);
            page.LoadValues(p => { });
            for (int i = 0; i < 200 && page.GetControlByCID(cid)?.ValueString != value; i++)
            {
                await Task.Delay(100);
            }
            return page;
        }

        private static RcppDevice Device(StandIn standIn)
        {
            return new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
        }

        [Fact]
        public async Task TheLicencesPageShowsTheLicencesTheStandInHolds()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = Device(standIn);
                await device.Connect();
                LogicDynTabPage page = await OpenPage(device, "Licenses", "/licenses/variant/Variant", "1");
                Assert.Equal("1", page.GetControlByCID("/licenses/variant/Variant").ValueString);
                // Two options held: the single licence shows as multiple, the list names both.
                Assert.True(page.GetControlByCID("/licenses/installed/License").MultipleValue);
                // The manager hands its licence list to the label's "text" attribute.
                IDynControl licenses = page.GetControlByCID("/licenses/installed/Licenses");
                Type t = licenses.GetType();
                while (t.GetField("m_text", BindingFlags.Instance | BindingFlags.NonPublic) == null)
                {
                    t = t.BaseType;
                }
                Assert.Equal("3=Option 3, 12=Option 12", t.GetField("m_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(licenses));
                device.Dispose();
            }
        }

        [Fact]
        public async Task TheNetworkPageWritesTheGatewayToTheStandIn()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = Device(standIn);
                await device.Connect();
                LogicDynTabPage page = await OpenPage(device, "Network", "/network/netsettings/IPv4Gateway", "127.0.0.1");
                IDynControl gateway = page.GetControlByCID("/network/netsettings/IPv4Gateway");
                Assert.Equal("127.0.0.1", gateway.ValueString);
                var manager = page.GetControlByCID("/network/netsettings/ns");
                gateway.GuiValue = "127.0.0.254";
                gateway.IsValueChanged = true;
                manager.SaveValues();
                byte[] address = null;
                for (int i = 0; i < 100 && (address == null || address[19] != 254); i++)
                {
                    await Task.Delay(100);
                    address = await FirmwareTests.ReadStandIn(standIn, (Britetec.RcpPlus.OpCode)0xD0520C30, 0);
                }
                Assert.Equal(new byte[] { 127, 0, 0, 254 }, address.Skip(16).Take(4).ToArray());
                device.Dispose();
            }
        }

        /// <summary>
        /// The stand-in is a table-mode device (daylight-saving table): its time zone is the daylight-saving zone
        /// (024E), which the time box shows and which its save writes back.
        /// </summary>
        [Fact]
        public async Task TheNetworkPageShowsTheDaylightSavingZoneInTheTimeZoneBoxAndWritesItBack()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = Device(standIn);
                await device.Connect();
                LogicDynTabPage page = await OpenPage(device, "Network", "/network/time/TimeZone", "3600");
                IDynControl timeZone = page.GetControlByCID("/network/time/TimeZone");
                Assert.Equal("3600", timeZone.ValueString);
                var manager = page.GetControlByCID("/network/time/ts");
                timeZone.GuiValue = "7200";
                manager.IsValueChanged = true;
                manager.SaveValues();
                byte[] zone = null;
                for (int i = 0; i < 100 && (zone == null || zone[2] != 0x1C); i++)
                {
                    await Task.Delay(100);
                    zone = await FirmwareTests.ReadStandIn(standIn, (Britetec.RcpPlus.OpCode)0x024E0430, 0);
                }
                Assert.Equal(new byte[] { 0, 0, 0x1C, 0x20 }, zone);
                device.Dispose();
            }
        }

        /// <summary>
        /// The network services table gets a row per service of the stand-in (label, on/off, port: its cells reach
        /// their manager one level up, cm:../svc:); switching a service off writes that service back.
        /// </summary>
        [Fact]
        public async Task TheNetworkPageListsTheServicesAndWritesASwitchedOffService()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = Device(standIn);
                await device.Connect();
                LogicDynTabPage page = await OpenPage(device, "Network", "/network/services/svclist/cm:../svc:4.Label", "TELNET");
                Assert.Equal("HTTP", page.GetControlByCID("/network/services/svclist/cm:../svc:1.Label").ValueString);
                Assert.Equal("80", page.GetControlByCID("/network/services/svclist/cm:../svc:1.Port").ValueString);
                Assert.Equal("TELNET", page.GetControlByCID("/network/services/svclist/cm:../svc:4.Label").ValueString);
                IDynControl http = page.GetControlByCID("/network/services/svclist/cm:../svc:1.Enabled");
                Assert.Equal("True", http.ValueString);
                http.GuiValue = "False";
                http.GetType().GetMethod("SendEventValueChanged").Invoke(http, null);
                page.GetControlByCID("/network/services/svc").SaveValues();
                var services = new ConfNetworkServices(null);
                for (int i = 0; i < 100 && services.Get("HTTP")?.Enable != 0; i++)
                {
                    await Task.Delay(100);
                    services = new ConfNetworkServices(await FirmwareTests.ReadStandIn(standIn, (Britetec.RcpPlus.OpCode)0x0C620C30, 0));
                }
                Assert.Equal(0u, services.Get("HTTP").Enable);
                Assert.Equal(1u, services.Get("RCP").Enable);
                Assert.Equal(7, services.Items.Count);
                device.Dispose();
            }
        }

        /// <summary>A tab control that counts the reloads it is asked for.</summary>
        private class CountingTabControl : FormsDynTabControl
        {
            public volatile int Reloads;

            public CountingTabControl() : base(new LineResourceView(CM_Resource.Devices, null, new IoTarget()), null)
            {
            }

            public override void ReloadLayout(params string[] skip)
            {
                Reloads++;
                base.ReloadLayout(skip);
            }
        }

        /// <summary>
        /// A reload of the page layout (asked for when device access is saved) runs the layout's own reload on the
        /// control's thread once; under Mono the queued reload ran the override again and queued itself for ever, so
        /// the window hung after the save. The control lives on a thread of its own that handles its messages for a
        /// moment, so a reload that queues itself for ever holds up only that thread, not the test.
        /// </summary>
        [Fact]
        public void AReloadOfTheTabControlRunsOnceOnItsThread()
        {
            CountingTabControl tabControl = null;
            var thread = new System.Threading.Thread(() =>
            {
                tabControl = new CountingTabControl();
                IntPtr handle = tabControl.FormsControl.Handle;
                tabControl.ReloadLayout();
                for (int i = 0; i < 30; i++)
                {
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(10);
                }
            }) { IsBackground = true };
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
            bool ended = thread.Join(5000);
            Assert.Equal(1, tabControl.Reloads);
            Assert.True(ended);
        }

        /// <summary>A device view that counts the reloads its pages ask for.</summary>
        private class CountingView : LineResourceView
        {
            public volatile int Reloads;

            public CountingView(IDevice device) : base(CM_Resource.SystemDevices, null, new IoTarget(device))
            {
            }

            public override void Reload() => Reloads++;
        }

        /// <summary>
        /// A save that restarts the device (network settings, software variant) leaves the page waiting for the device;
        /// when it is back, the pages of the active view reload the view (they were frozen, so a --device session
        /// stayed on "No relevant settings available" until the program was restarted).
        /// </summary>
        [Fact]
        public void TheActiveDeviceViewReloadsWhenItsResetDeviceIsBack()
        {
            var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url("rcpp://service:pw@127.0.0.1:1"));
            var view = new CountingView(device);
            var configView = new FormsDeviceConfigView(view);
            view.ActiveView = true;
            configView.DynTabControl.ReloadAfterDeviceReset = true;
            device.Status = DeviceStatus.Online;
            for (int i = 0; i < 100 && view.Reloads == 0; i++)
                System.Threading.Thread.Sleep(100);
            Assert.Equal(1, view.Reloads);
            device.Dispose();
        }

        /// <summary>
        /// The upload dialog's Start checks and queues the selected devices one after the other on the window's thread.
        /// The first one queued shows its firmware lock, for which the device view reloads; a reload there loads the
        /// selected devices anew (values emptied until read again), so the next camera's check found no version
        /// ("Invalid firmware version"). The loop here takes as long as that reload needs to reach the next camera.
        /// </summary>
        [Fact]
        public void EverySelectedCameraIsQueuedThoughTheDeviceViewShowsTheFirstOnesFirmwareLock()
        {
            string dir = Path.GetDirectoryName(typeof(StandIn).Assembly.Location);
            string[] camera = { "--user", "service", "--password", "pw", "--data", Path.Combine(dir, "device.txt") + "," + Path.Combine(dir, "cpp4camera.txt") };
            // A CPP4 firmware file (target 0x103, version 7.80).
            string file = FirmwareTests.FirmwareFile(Path.GetTempPath(), "cpp4_" + Guid.NewGuid().ToString("N") + ".fw", 0x103, new byte[] { 0, 0, 7, 0x80 });
            using (var first = StandIn.Start(camera))
            using (var second = StandIn.Start(camera))
            {
                var devices = new[] { first, second }.Select(s => new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url($"rcpp://service:pw@127.0.0.1:{s.RcpPort}"))).ToArray();
                foreach (var device in devices)
                {
                    device.Connect().Wait();
                    device.CreateNewDeviceType();
                }
                var view = new DeviceResourceView();
                var configView = new FormsDeviceConfigView(view);
                var selected = new TaskCompletionSource<bool>();
                view.selectedTargetChanged += t => selected.TrySetResult(true);
                view.Select(new IoTarget(devices), "");
                Assert.True(selected.Task.Wait(20000));
                // A load that ended less than a second ago is not read again (RcppDevice.LoadInitialValuesAsync).
                System.Threading.Thread.Sleep(1500);
                configView.InitDynLayout();
                // From now on the second camera answers its version empty, so a new load leaves it empty (in the window
                // only until the camera's answer, which is how long the check found it empty).
                var written = new TaskCompletionSource<bool>();
                new Britetec.RcpPlus.RcpClient($"rcpp://127.0.0.1:{second.RcpPort}", new System.Net.NetworkCredential("service", "pw"))
                    .sendRequest(5000, (Britetec.RcpPlus.OpCode)0x002F1031, 0, 0, new Britetec.RcpPlus.RcpOutputStream(), (o, hdr, payload) => written.TrySetResult(hdr.status == 0), null);
                Assert.True(written.Task.Result);
                var helper = new Britetec.VidosLite.ConfigManager.Components.FirmwareUpload.FirmwareHelper(new[] { file });
                DeviceManager.SynchronizingObject.Invoke(new Action(() =>
                {
                    devices[0].FirmwareUpdate.Init(helper, true);
                    for (int i = 0; i < 20 && devices[1].SWVersion != ""; i++)
                        System.Threading.Thread.Sleep(100);
                    devices[1].FirmwareUpdate.Init(helper, true);
                }), null);

                Assert.Equal(new[] { "Queued for update", "Queued for update" }, devices.Select(d => d.FirmwareUpdate.StateMessage));
                view.Shutdown();
                foreach (var device in devices)
                    device.Dispose();
            }
            File.Delete(file);
        }

        [Fact]
        public void TheGroupsOfABuiltPageStackInOneColumnAndTheFieldsShowTheirCaptions()
        {
            var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url("rcpp://service:pw@127.0.0.1:1"));
            ConfigXml configXml = ConfigXmlCollectionFactory.ConfigXmlCollection.GetConfigXml("hwF0001300-sw00000610");
            ConfigXmlPage general = configXml.ConfigXmlPages.Single(p => p.Name == "General");
            var resourceView = new LineResourceView(CM_Resource.Devices, null, new IoTarget(device));
            var page = new FormsDynTabPage(new LogicDynTabControl(resourceView, null), general, configXml.ConfigXmlPageGroups, new System.Drawing.Size(800, 600));
            using (var form = new System.Windows.Forms.Form { Size = new System.Drawing.Size(900, 700) })
            {
                var tabs = new System.Windows.Forms.TabControl { Dock = System.Windows.Forms.DockStyle.Fill };
                tabs.TabPages.Add(page.TabPage);
                form.Controls.Add(tabs);
                form.Show();
                page.CreatePage();
                page.Activate();
                System.Windows.Forms.Application.DoEvents();
                System.Windows.Forms.Control ident = page.GetControlByCID("/general/ident").Control;
                System.Windows.Forms.Control version = page.GetControlByCID("/general/version").Control;

                Assert.Equal(ident.Left, version.Left);
                Assert.True(version.Top >= ident.Bottom, $"{version.Top} < {ident.Bottom}");

                // The caption of "Device name" is painted by its group above the field.
                System.Windows.Forms.Control unitName = page.GetControlByCID("/general/ident/UnitName").Control;
                using (var bitmap = new System.Drawing.Bitmap(ident.Width, ident.Height))
                {
                    ident.DrawToBitmap(bitmap, new System.Drawing.Rectangle(0, 0, ident.Width, ident.Height));
                    int inked = 0;
                    for (int x = unitName.Left; x < unitName.Right; x++)
                        for (int y = unitName.Top - unitName.Margin.Top; y < unitName.Top; y++)
                            if (bitmap.GetPixel(x, y).ToArgb() != ident.BackColor.ToArgb())
                                inked++;
                    Assert.True(inked > 20, $"{inked} caption pixels");
                }
            }
            device.Dispose();
        }

        [Fact]
        public void TheDeviceLayoutAfterAnInfoMessageShowsItsPages()
        {
            var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url("rcpp://service:pw@127.0.0.1:1"));
            var tab = new FormsDynTabControl(new LineResourceView(CM_Resource.Devices, null, new IoTarget(device)), null);
            using (var form = new System.Windows.Forms.Form { Size = new System.Drawing.Size(900, 700) })
            {
                form.Controls.Add(tab.FormsControl);
                form.Show();
                // A scanned device before its authentication: the info message's page is shown and chosen.
                tab.SetConfigXml(ConfigXmlCollectionFactory.ConfigXmlCollection.GetConfigXml("info_message"));
                tab.CreateActivatePage();
                Assert.Equal("/info", tab.SelectedPageAbsoluteCID);

                // Authenticated, the device's own layout follows (it has no page in the info page's group).
                tab.SetConfigXml(ConfigXmlCollectionFactory.ConfigXmlCollection.GetConfigXml("hwF0001300-sw00000610"));
                tab.CreateActivatePage();
                var titles = tab.FormsControl.TabPages.Cast<System.Windows.Forms.TabPage>().Select(t => t.Text).ToList();
                Assert.Contains("General", titles);
                Assert.Equal("/general", tab.SelectedPageAbsoluteCID);
            }
            device.Dispose();
        }

        /// <summary>
        /// The pages of a selection that came in late (two devices, one hidden by the filter) leave the focus in the filter
        /// box: Mono's tab control took it when it got its first page, and the next keys went astray.
        /// </summary>
        [Fact]
        public void TheFilterBoxKeepsTheFocusWhileThePagesOfASelectionAreAdded()
        {
            var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url("rcpp://service:pw@127.0.0.1:1"));
            var tab = new FormsDynTabControl(new LineResourceView(CM_Resource.Devices, null, new IoTarget(device)), null);
            using (var form = new System.Windows.Forms.Form { Size = new System.Drawing.Size(900, 700) })
            {
                var filter = new Britetec.VidosLite.ConfigManager.DBControls.FilterControl { Dock = System.Windows.Forms.DockStyle.Top };
                tab.FormsControl.Dock = System.Windows.Forms.DockStyle.Fill;
                form.Controls.Add(tab.FormsControl);
                form.Controls.Add(filter);
                form.Show();
                // The pointer stays on the box, as while typing there (a page takes the focus when the pointer first enters it).
                System.Windows.Forms.Cursor.Position = filter.PointToScreen(new System.Drawing.Point(5, 5));
                filter.SetFocus();
                System.Windows.Forms.Application.DoEvents();
                tab.SetConfigXml(ConfigXmlCollectionFactory.ConfigXmlCollection.GetConfigXml("info_message"));
                tab.CreateActivatePage();
                System.Windows.Forms.Application.DoEvents();
                Assert.Equal("/info", tab.SelectedPageAbsoluteCID);
                Assert.True(filter.IsFocused);
            }
            device.Dispose();
        }

        /// <summary>
        /// The last unlock of the tab control repaints it with all its inner controls, as user32's unlock does (Mono has
        /// none): the scheduler's days took the values F5 read without a repaint of their own and showed the old ones.
        /// </summary>
        [Fact]
        public void TheLastUnlockOfTheTabControlRepaintsItsInnerControls()
        {
            var tab = new FormsDynTabControl(new LineResourceView(CM_Resource.Devices, null, new IoTarget()), null);
            using (var form = new System.Windows.Forms.Form { Size = new System.Drawing.Size(400, 300) })
            {
                var page = new System.Windows.Forms.TabPage("Recording");
                var group = new System.Windows.Forms.Panel { Dock = System.Windows.Forms.DockStyle.Fill };
                var days = new System.Windows.Forms.Panel { Dock = System.Windows.Forms.DockStyle.Fill };
                group.Controls.Add(days);
                page.Controls.Add(group);
                tab.FormsControl.TabPages.Add(page);
                tab.FormsControl.Dock = System.Windows.Forms.DockStyle.Fill;
                form.Controls.Add(tab.FormsControl);
                int paints = 0;
                days.Paint += (s, e) => paints++;
                form.Show();
                Action pump = () => { for (int i = 0; i < 30; i++) { System.Windows.Forms.Application.DoEvents(); System.Threading.Thread.Sleep(10); } };
                pump();
                paints = 0;
                tab.LockWindowUpdate();
                tab.UnLockWindowUpdate();
                pump();
                Assert.True(paints > 0, "The inner control was not repainted");
            }
        }

        [Fact]
        public void TheTempFolderOfAPageFolderIsNamedAfterItsDirectoryWithEitherSeparator()
        {
            string linux = ConfigXmlTools.ComposeTmpConfigXmlPath("/home/user/pages/");
            Assert.Equal(linux, ConfigXmlTools.ComposeTmpConfigXmlPath("/home/user/pages/10_rcpp_device.xml"));
            Assert.NotEqual(linux, ConfigXmlTools.ComposeTmpConfigXmlPath("/home/user/other/"));
            Assert.Equal(ConfigXmlTools.ComposeTmpConfigXmlPath(@"C:\pages\"), ConfigXmlTools.ComposeTmpConfigXmlPath(@"C:\pages\a.xml"));
        }

        [Fact]
        public async Task ASavedChangeOnADevicePageIsWrittenToTheTelemetryLogWhileItsCategoryIsOn()
        {
            string file = Britetec.VidosLite.ConfigManager.Components.Telemetry.TelemetryLogger.LogfilePathName.Replace('\\', Path.DirectorySeparatorChar);
            LoggingCategory active = CmLog.Active;
            CmLog.Active = active | LoggingCategory.Telemetry;
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                try
                {
                    var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
                    await device.Connect();
                    ConfigXml configXml = ConfigXmlCollectionFactory.ConfigXmlCollection.GetConfigXml(device.GetHwSwKey());
                    var page = new WebDynTabPage(new LogicDynTabControl(new LineResourceView(CM_Resource.Devices, null, new IoTarget(device)), null),
                        configXml.ConfigXmlPages.Single(p => p.Name == "General"), configXml.ConfigXmlPageGroups, Sync);
                    page.CreatePage();
                    page.Freeze(false);
                    await Run(page.LoadValues);
                    string mark = "Gate " + Guid.NewGuid().ToString("N").Substring(0, 6);
                    IDynControl unitName = page.GetControlByCID("/general/ident/UnitName");
                    unitName.GuiValue = mark;
                    unitName.IsValueChanged = true;
                    await Run(page.SaveValues);
                    Britetec.VidosLite.ConfigManager.Components.Telemetry.TelemetryLogger.Instance.Close();
                    Assert.Contains(mark, File.ReadAllText(file));
                    device.Dispose();
                }
                finally
                {
                    CmLog.Active = active;
                }
            }
        }

        [Fact]
        public async Task TheCertificatesPageOffersToCreateWhatTheStandInSupports()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = Device(standIn);
                await device.Connect();
                LogicDynTabPage page = await OpenPage(device, "Certificates", "/certificates/certs/InfoLabel", "");
                // The store supports certificates and the request options name the signing request (0) and
                // self-signed (3) request types, so both buttons are offered.
                IDynControl genCert = page.GetControlByCID("/certificates/certs/GenCert");
                IDynControl genSigningReq = page.GetControlByCID("/certificates/certs/GenSigningReq");
                for (int i = 0; i < 200 && (genCert.AlwaysDisabled || genSigningReq.AlwaysDisabled); i++)
                {
                    await Task.Delay(100);
                }
                Assert.False(genCert.AlwaysDisabled);
                Assert.False(genSigningReq.AlwaysDisabled);
                // The certificate's usage is the stand-in's usage whose labels (0BF2) name it: HTTPS server, the first bit.
                IDynControl certs = page.GetControlByCID("/certificates/certs/certs");
                IDynControl usage = null;
                for (int i = 0; i < 100 && usage?.ValueString != "1"; i++)
                {
                    await Task.Delay(100);
                    var slaves = (System.Collections.Generic.IEnumerable<IDynControl>)certs.GetType().GetMethod("GetSlaves").Invoke(certs, new object[] { null });
                    usage = slaves.SingleOrDefault(c => ControlManagerTools.Parse(c).Name == "Usage");
                }
                Assert.Equal("1", usage?.ValueString);
                device.Dispose();
            }
        }

        /// <summary>
        /// The certificate dialog fills in the common name (the device's address) whether the device's DNS name and host
        /// address are still to be read, which the dialog does as it is built, or are read already.
        /// </summary>
        [Fact]
        public async Task TheCertificateDialogFillsInTheCommonNameWhetherTheDeviceAddressIsReadOrNot()
        {
            string dir = Path.GetDirectoryName(typeof(StandIn).Assembly.Location);
            string names = Path.GetTempFileName();
            File.WriteAllText(names, "F0D61430 0 cam1.example.net\nF0D50C30 0 7F 00 00 01\n");
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", Path.Combine(dir, "device.txt") + "," + names }))
            {
                var device = Device(standIn);
                await device.Connect();
                var values = new Britetec.VidosLite.ConfigManager.Certificates.Certificates.DeviceValueCollection { { device, null } };
                var keyTypes = new System.Collections.Generic.Dictionary<uint, string> { { 1, "RSA 2048" } };
                var type = Britetec.VidosLite.ConfigManager.Certificates.CertificateDialogTypeEn.Certificate;
                Assert.Equal("", device.GetDeviceValue(Britetec.RcpPlus.OpCode.UPDATE2_ID_TRANSMISSION_DNS_NAME)?.GetString() ?? "");
                // Built on the thread that takes the answers (the program's window thread), as the page builds it on its own.
                using (var dialog = (Britetec.VidosLite.ConfigManager.Certificates.CertificateDialog)Sync.Invoke(
                    new Func<Britetec.VidosLite.ConfigManager.Certificates.CertificateDialog>(() => new Britetec.VidosLite.ConfigManager.Certificates.CertificateDialog(type, keyTypes, values))))
                {
                    for (int i = 0; i < 100 && dialog["CN"].Text != "127.0.0.1"; i++)
                    {
                        await Task.Delay(100);
                    }
                    Assert.Equal("127.0.0.1", dialog["CN"].Text);
                }
                Assert.Equal("cam1.example.net", device.GetDeviceValue(Britetec.RcpPlus.OpCode.UPDATE2_ID_TRANSMISSION_DNS_NAME).GetString());
                using (var dialog = new Britetec.VidosLite.ConfigManager.Certificates.CertificateDialog(type, keyTypes, values))
                {
                    Assert.Equal("127.0.0.1", dialog["CN"].Text);
                }
                device.Dispose();
            }
            File.Delete(names);
        }

        /// <summary>
        /// An address box that allows a port (allowport="true") gives the address with its port to a Table View cell or
        /// CSV line and takes it back from one.
        /// </summary>
        [Fact]
        public void AnAddressBoxThatAllowsAPortGivesAndTakesTheAddressWithItsPort()
        {
            IDynControl box = DynControlCollection.Control["ipbox"].CreateControl(null);
            box.SetAttribute("allowport", "true");
            box.ValueString = "192.168.0.10:8080";
            Assert.Equal("192.168.0.10:8080", box.CsvValue);
            box.CsvValue = "192.168.0.20:8081";
            Assert.Equal("192.168.0.20:8081", box.ValueString);
        }

        /// <summary>
        /// A device type rule (a page's alldevicetypesmatch, an address box's device type lists) that names a base type
        /// with its variant id takes the OEM device of that base type, as the rule with the base type alone does.
        /// </summary>
        [Fact]
        public void ATypeRuleWithTheBaseTypeAndVariantIdTakesItsOemDevice()
        {
            var device = new RcppDevice(DeviceType.RTCAM_7000D, "", new Url("rcpp://service:pw@127.0.0.1:1"));
            Assert.True(RcppUtil.AllDeviceTypesMatch(device, new[] { "Dinion_HD_1080p_HDR" }));
            Assert.True(RcppUtil.AllDeviceTypesMatch(device, new[] { "Dinion_HD_1080p_HDR_vid00" }));
        }

        /// <summary>
        /// A selection of an OEM device and a device of another type does not all match the OEM device's base type.
        /// </summary>
        [Fact]
        public void ADeviceAfterAnOemDeviceIsMatchedByItsOwnType()
        {
            var oem = new RcppDevice(DeviceType.RTCAM_7000D, "", new Url("rcpp://service:pw@127.0.0.1:1"));
            var other = new RcppDevice(DeviceType.Dinion_HD_720p, "", new Url("rcpp://service:pw@127.0.0.1:1"));
            Assert.False(RcppUtil.AllDeviceTypesMatch(new System.Collections.ArrayList { oem, other }, new[] { DeviceType.Dinion_HD_1080p_HDR }));
        }

        /// <summary>
        /// A type rule with a variant id takes the device of that variant, also after a device of the same type and
        /// another variant was matched.
        /// </summary>
        [Fact]
        public void ATypeRuleWithAVariantIdTakesEachDeviceByItsOwnVariant()
        {
            var first = new RcppDevice(DeviceType.Dinion_HD_720p, "", new Url("rcpp://service:pw@127.0.0.1:1")) { XmlDeviceDetails = new XmlDeviceDetails { VariantID = 1 } };
            var second = new RcppDevice(DeviceType.Dinion_HD_720p, "", new Url("rcpp://service:pw@127.0.0.1:1")) { XmlDeviceDetails = new XmlDeviceDetails { VariantID = 2 } };
            Assert.True(RcppUtil.AllDeviceTypesMatch(first, new[] { "Dinion_HD_720p_vid01" }));
            Assert.True(RcppUtil.AllDeviceTypesMatch(second, new[] { "Dinion_HD_720p_vid02" }));
        }

        /// <summary>
        /// A device family rule with a version (vj8000 with an operator) takes only a device of that family.
        /// </summary>
        [Fact]
        public void AFamilyRuleWithAVersionTakesOnlyADeviceOfItsFamily()
        {
            var device = new RcppDevice(DeviceType.Dinion_HD_720p, "", new Url("rcpp://service:pw@127.0.0.1:1")) { SWVersion = "00000610" };
            Assert.False(RcppUtil.AllDeviceFamilyMatch(device, "vj8000_>=_v400"));
        }

        /// <summary>
        /// A family rule's parameter with a version and no operator is not compared with the operator of the parameter
        /// before it (all_v100 takes firmware 1.00 to 1.49 only).
        /// </summary>
        [Fact]
        public void AFamilyParameterWithoutOperatorTakesNoOperatorOfTheOneBefore()
        {
            var device = new RcppDevice(DeviceType.Dinion_HD_720p, "", new Url("rcpp://service:pw@127.0.0.1:1")) { SWVersion = "00000610" };
            Assert.False(RcppUtil.AllDeviceFamilyMatch(device, "vrm_proxy_>=_v400", "all_v100"));
        }

        /// <summary>
        /// Bits that are the same on every selected device are no mixed state, also where the value is only as long as
        /// the bytes that hold them (byte 0 of the video input format).
        /// </summary>
        [Fact]
        public void EqualBitsOfAShortValueAreNoMixedState()
        {
            var devices = new System.Collections.ArrayList();
            var formatEx = (Britetec.RcpPlus.OpCode)0x0B100C30; // CONF_VIDEO_INPUT_FORMAT_EX
            for (int i = 0; i < 2; i++)
            {
                var device = new RcppDevice(DeviceType.Dinion_HD_720p, "", new Url("rcpp://service:pw@127.0.0.1:1"));
                device.GetDeviceValue(formatEx).SetValue(1, new byte[] { 1, 0 });
                devices.Add(device);
            }
            Assert.False(RcppUtil.MultipleBits(devices, 0, 0, 7, RcpPlusValue.GetCmd(formatEx, 1)));
        }

        /// <summary>
        /// The wide hue range (capability 1) lists -4 and -2 for the steps 7 and 8, below 0.
        /// </summary>
        [Fact]
        public void TheWideHueRangeListsTheStepsBelowZeroAsNegative()
        {
            var device = new RcppDevice(DeviceType.Dinion_HD_720p, "", new Url("rcpp://service:pw@127.0.0.1:1"));
            var caps = new ConfDeviceCapabilities();
            caps.BiComDeviceCapabilities.Set(new byte[] { 1, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0 }); // byte 14 as sent last
            typeof(RcppDevice).GetProperty("ConfDeviceCapabilities", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(device, caps);
            Assert.Contains("|6=-6|7=-4|8=-2|9=0|", RcppUtil.GetValueMap(new System.Collections.ArrayList { device }, new[] { "ColorHueRange" }));
        }

        private class ShutterListDevice : RcppDevice
        {
            public ShutterListDevice() : base(DeviceType.Dinion_HD_720p, "", new Url("rcpp://service:pw@127.0.0.1:1")) { }

            public override Britetec.VidosLite.ConfigManager.BiComTools.BiComValue GetBiComValue(string opCode)
            {
                var value = new Britetec.VidosLite.ConfigManager.BiComTools.BiComValue(opCode, this);
                value.SetValue(new byte[] { 0, 0, 0, 1, 0, 0, 0, 8 }); // one entry: 8/1024 s
                return value;
            }
        }

        /// <summary>
        /// The longest automatic shutter list names each time by its fraction of a second: 8 (in 1/1024 s) is 1/128.
        /// </summary>
        [Fact]
        public void TheAutoShutterListNamesEachTimeByItsFractionOfASecond()
        {
            Assert.Equal("8=1/128", RcppUtil.GetValueMap(new System.Collections.ArrayList { new ShutterListDevice() }, new[] { "bicom:0004011C0Da", "ValueArray", "ItemLength", "4", "FirstItemIsCount" }));
        }

        /// <summary>
        /// A link label whose text attribute holds no link ("text|link") shows the text.
        /// </summary>
        [Fact]
        public void ALinkLabelWhoseTextHoldsNoLinkShowsTheText()
        {
            IDynControl label = DynControlCollection.Control["linklabel"].CreateControl(new AttributesClass());
            label.SetAttribute("text", "Visit Remote Portal");
            Assert.Equal("Visit Remote Portal", label.ValueString);
        }

        /// <summary>
        /// A set box kept as a bitfield (format="bitfield") takes the item names of a Table View cell or CSV line as the
        /// bits of those items.
        /// </summary>
        [Fact]
        public void ABitfieldSetBoxTakesTheItemNamesOfATableCellAsTheirBits()
        {
            IDynControl box = DynControlCollection.Control["setbox"].CreateControl(null);
            box.SetAttribute("format", "bitfield");
            box.SetAttribute("valuemap", "1=Low|2=Mid|3=High");
            box.CsvValue = "Low, High";
            Assert.Equal("5", box.ValueString);
        }

        /// <summary>
        /// A combo box item picked by an expression (valuemapexpr) written with spaces around the operator is selected
        /// when the value meets it.
        /// </summary>
        [Fact]
        public void AComboBoxItemWhoseExpressionHasSpacesIsPickedByAValueThatMeetsIt()
        {
            IDynControl box = DynControlCollection.Control["combobox"].CreateControl(null);
            box.SetAttribute("valuemap", "1=Low|2=High");
            box.SetAttribute("valuemapexpr", "2:$value > 10");
            box.ValueString = "15";
            Assert.Equal("2", box.ValueString);
        }

        /// <summary>
        /// A value list entry with a negative value reads as no unsigned number instead of throwing.
        /// </summary>
        [Fact]
        public void AValueMapItemWithANegativeValueReadsAsNoUnsignedNumber()
        {
            Assert.Equal(0u, new ValueMapItem("-1=Off").ValueAsUInt);
        }

        /// <summary>
        /// A spin box kept as an ISO duration in minutes (isoDuration="M") gives back the duration it took.
        /// </summary>
        [Fact]
        public void ASpinBoxWithAnIsoDurationInMinutesGivesBackTheDurationItTook()
        {
            IDynControl box = DynControlCollection.Control["spinbox"].CreateControl(null);
            box.SetAttribute("max", "1000");
            box.SetAttribute("isoDuration", "M");
            box.ValueString = "PT5M";
            Assert.Equal("PT5M", box.ValueString);
        }

        /// <summary>
        /// A count of minutes entered in a spin box kept as an ISO duration is given out as that duration.
        /// </summary>
        [Fact]
        public void ASpinBoxWithAnIsoDurationGivesOutTheCountEnteredAsTheDuration()
        {
            IDynControl box = DynControlCollection.Control["spinbox"].CreateControl(null);
            box.SetAttribute("max", "1000");
            box.SetAttribute("isoDuration", "M");
            box.GuiValue = "5";
            Assert.Equal("PT5M", box.ValueString);
        }

        /// <summary>
        /// Two devices that hold the same ISO duration give a spin box one value, not a multiple one.
        /// </summary>
        [Fact]
        public void ASpinBoxWithAnIsoDurationTakesTheSameDurationOfTwoDevicesAsOneValue()
        {
            IDynControl box = DynControlCollection.Control["spinbox"].CreateControl(null);
            box.SetAttribute("max", "1000");
            box.SetAttribute("isoDuration", "M");
            box.RequestCount = 2;
            box.AddValue("a", "PT5M", null);
            box.AddValue("b", "PT5M", null);
            Assert.False(box.MultipleValue);
        }

        /// <summary>
        /// Two devices that hold the same text with bare line feeds give a text box that text, not a multiple value.
        /// </summary>
        [Fact]
        public void ATextBoxTakesTheSameMultiLineTextOfTwoDevicesAsOneValue()
        {
            IDynControl box = DynControlCollection.Control["textbox"].CreateControl(null);
            box.SetAttribute("multiline", "true");
            box.RequestCount = 2;
            box.AddValue("a", "line 1\nline 2", null);
            box.AddValue("b", "line 1\nline 2", null);
            Assert.False(box.MultipleValue);
        }

        /// <summary>
        /// An equalizer that no one listens to takes a mouse release on a band.
        /// </summary>
        [Fact]
        public void AnEqualizerWithoutListenersTakesAMouseRelease()
        {
            using (var equalizer = new EqualizerTrigger())
            {
                typeof(System.Windows.Forms.Control).GetMethod("OnMouseUp", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(equalizer, new object[] { new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, 10, 10, 0) });
            }
        }

        [Fact]
        public void PageKeysPickTheDevicePageTheMessagePageOrNone()
        {
            ConfigXmlCollection devices = ConfigXmlCollectionFactory.ConfigXmlCollection;
            Assert.Contains(devices.GetConfigXml("hwF0001300-sw00000610").ConfigXmlPages, p => p.Name == "General");
            Assert.Contains(devices.GetConfigXml("cert_message").ConfigXmlPages, p => p.Name == "Information");
            // A hardware version that is not 8 hex digits gives the empty key, which no page matches.
            Assert.Null(devices.GetConfigXml(""));
            Assert.Null(devices.GetConfigXml("hwF00013-sw00000610"));
            Assert.Contains(ConfigXmlCollectionFactory.ConfigXmlCollectionPreferences.GetConfigXml("Applications_ConfigManager").ConfigXmlPages, p => p.Name == "Security");
        }

        [Fact]
        public void EachCollectionLoadsItsHookLibraryFromTheProgramFolder()
        {
            Assert.Equal("79F289B5EE73DF408EE28C584140F7BC83064752", ConfigXmlCollectionFactory.ConfigXmlCollection.ConfigXmlLib.Signature);
            Assert.Equal("A7EE80382B25658117425954E28CB29C9A700B0D", ConfigXmlCollectionFactory.ConfigXmlCollectionPreferences.ConfigXmlLib.Signature);
        }

        [Fact]
        public void APageFileThatStartsWithAnXmlDeclarationGivesItsPages()
        {
            string dir = Path.Combine(Path.GetTempPath(), "dynlayout-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "pages"));
            try
            {
                File.WriteAllText(Path.Combine(dir, "config.xml"), "<config match=\"^x$\"><page ref=\"pages/p.xml\"/></config>");
                File.WriteAllText(Path.Combine(dir, "pages", "p.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<pages><page name=\"P\" id=\"p\" pgroup=\"G\"><group name=\"G\"/></page></pages>");
                Assert.Contains(new ConfigXmlCollection(new[] { dir }).GetConfigXml("x").ConfigXmlPages, p => p.Name == "P");
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void AHookSnippetIsBuiltIntoALibraryUnderTheHashOfItsText()
        {
            string dir = Path.Combine(Path.GetTempPath(), "dynlayout-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                const string snippet = "void OnGuiAction() { Enable(true, \"$buttonset\"); }";
                File.WriteAllText(Path.Combine(dir, "page.xml"), "<config match=\"^x$\"><page name=\"P\"><group name=\"G\">"
                    + "<textbox id=\"rcpp:00241430n0\" cid=\"UnitName\"><label>Name</label><cssrc>" + snippet + "</cssrc></textbox></group></page></config>");
                var collection = new ConfigXmlCollection(new[] { dir });
                string program = typeof(ConfigXmlLibBase).Assembly.Location;
                Assert.True(ConfigXmlLibLoader.CreateLib(null, collection, dir, dir, CollectionType.Devices, program), ConfigXmlLibLoader.Errors.ToString());

                // Built against a library (.dll) rather than the program (.exe), the file is L_DeviceConfig.dll.
                string file = ConfigXmlTools.ComposeFileNamePrefix(program.EndsWith(".dll"), CollectionType.Devices) + ".dll";
                Type lib = Assembly.LoadFile(Path.Combine(dir, file)).GetType("Britetec.VidosLite.ConfigManager.ConfigXmlLib.ConfigXmlLib");
                string hook = "HK_" + Cryptography.ComputeSHA1(snippet) + "__OnGuiAction";
                Assert.NotNull(lib.GetMethod(hook, BindingFlags.Instance | BindingFlags.NonPublic));
                Assert.Equal(collection.Signature, ((IConfigXmlLib)Activator.CreateInstance(lib)).Signature);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
#endif
    }
}
