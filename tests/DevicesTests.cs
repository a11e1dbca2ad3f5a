using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;
#if DEVICES_IN_BUILD
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using StandIn = DeviceStandIn.Device;
#endif

namespace ConfigManager.Tests
{
    /// <summary>
    /// The network scan and the RCP+ device against the device stand-in on 127.0.0.1, and the
    /// scan reply's rules.
    /// </summary>
    public class DevicesTests
    {
#if DEVICES_IN_BUILD
        [Fact]
        public void ScanReplyGivesHardwareAndSoftwareVersionTypeIdsAndPorts()
        {
            var details = XmlDeviceDetails.ParseXmlDeviceDetails("<root><device><unitName>Gate</unitName><unitIPAddress>10.0.0.7</unitIPAddress>"
                + "<serialNumber>f0001300:0000061a</serialNumber><deviceTypeIDs>0000012300000045000000AB</deviceTypeIDs>"
                + "<RCPPort>1800</RCPPort><Flags>1</Flags></device></root>");
            Assert.Equal("F0001300", details.HWVersion);
            Assert.Equal("0000061A", details.SWVersion);
            Assert.Equal(0x123u, details.ProductID);
            Assert.Equal(0xABu, details.BicomID);
            Assert.Equal((ushort)1800, details.RCPPort);
            Assert.Equal((ushort)80, details.HTTPPort);

            // A serial number too short to hold both versions gives zeros; no root gives no device.
            Assert.Equal("00000000", XmlDeviceDetails.ParseXmlDeviceDetails("<root><device><serialNumber>F0001300</serialNumber></device></root>").HWVersion);
            Assert.Null(XmlDeviceDetails.ParseXmlDeviceDetails("<scan/>"));
        }

        private static readonly Sanford.Threading.DelegateQueue Sync = new Sanford.Threading.DelegateQueue();

        static DevicesTests()
        {
            if (DeviceTypes.DeviceTypeInfo.Count == 0)
            {
                DeviceTypes.Init();
            }
            DeviceManager.Init(Sync);
            CMSecurity.EncryptConnection = CMSecurity.EncryptionEn.Optional;
        }

        private static StandIn StartStandIn()
        {
            return StandIn.Start(new[] { "--user", "service", "--password", "pw" });
        }

        [Fact]
        public async Task TheNetworkScanFindsTheDeviceWithItsNameTypeAndVersions()
        {
            // Both stand-ins answer the scan's broadcast on UDP 1757, the program's default port.
            using (var standIn = StartStandIn())
            using (var second = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "device2.txt") }))
            {
                // The unicast ONVIF scan reads the device view's IP filters through the main view, as in the program;
                // the control would install a WinForms context that no message loop runs, so the test's own stays.
                var context = System.Threading.SynchronizationContext.Current;
                var previous = Britetec.VidosLite.ConfigManager.GlobalState.Instance.MainViewResource;
                var mainView = new Britetec.VidosLite.ConfigManager.Controls.MainViewResource();
                System.Threading.SynchronizationContext.SetSynchronizationContext(context);
                var done = new TaskCompletionSource<IEnumerable<IDevice>>();
                bool onWindowSide = false;
                NetworkScanRcpPlusDevices.NetworkScanDoneEvent handler = d => { onWindowSide = !DeviceManager.SynchronizingObject.InvokeRequired; done.TrySetResult(d); };
                NetworkScanRcpPlusDevices.networkScanDone += handler;
                try
                {
                    NetworkScanRcpPlusDevices.Scan();
                    Assert.Same(done.Task, await Task.WhenAny(done.Task, Task.Delay(30000)));
                    var devices = await done.Task;
                    // Its handlers fill the trees of the windows (Device Allocator): it comes where the DeviceManager's events come.
                    Assert.True(onWindowSide);
                    IDevice device = devices.Single(d => d.URL.ID == "127.0.0.1:" + standIn.RcpPort);
                    Assert.IsType<RcppDevice>(device);
                        Assert.Equal("F0001300", device.HWVersion);
                    Assert.Equal("00000610", device.SWVersion);
                    Assert.Equal(DeviceTypes.GetDeviceType(0xF0001300, 0, 0, null), device.Type);
                    Assert.Equal("00-07-5F-00-00-01", device.MacAddress);
                    Assert.Equal(0, device.ZombieTTL);
                    Assert.NotEqual(DateTime.MinValue, NetworkScanRcpPlusDevices.DateTimeOfLastScan);
                    Assert.Equal("SecondCam", devices.Single(d => d.URL.ID == "127.0.0.1:" + second.RcpPort).Name);
                }
                finally
                {
                    NetworkScanRcpPlusDevices.networkScanDone -= handler;
                    Britetec.VidosLite.ConfigManager.GlobalState.Instance.MainViewResource = previous;
                    mainView.Dispose();
                }
            }
        }

        private static IEnumerable<System.Windows.Forms.Control> Descendants(System.Windows.Forms.Control parent) =>
            parent.Controls.Cast<System.Windows.Forms.Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));

        [Fact]
        public void TheDeviceEditorTakesTheProgramsOwnUrlForm()
        {
            using (var editor = new DeviceEditor(false, true))
            {
                var controls = Descendants(editor).ToList();
                var url = controls.Single(c => c.Text == CMSecurity.DefaultProtocol + "://");
                var ok = controls.Single(c => c.Text == "OK");
                url.Text = "rcpp://service:secret@127.0.0.1:17560";
                Assert.True(ok.Enabled);
                url.Text = "127.0.0.1:17560";
                Assert.True(ok.Enabled);
                url.Text = "ftp://127.0.0.1";
                Assert.False(ok.Enabled);
            }
        }

        [Fact]
        public async Task DevicesAddedFromAFileAreListedAfterTheScan()
        {
            // Expert edit > Add Devices...: one device per URL line, then a scan; the devices are not found by it.
            string file = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllLines(file, new[] { "127.0.0.1:2", "rcpp://service:pw@127.0.0.1:3", "no url here" });
            var context = System.Threading.SynchronizationContext.Current;
            var previous = Britetec.VidosLite.ConfigManager.GlobalState.Instance.MainViewResource;
            var mainView = new Britetec.VidosLite.ConfigManager.Controls.MainViewResource();
            System.Threading.SynchronizationContext.SetSynchronizationContext(context);
            var done = new TaskCompletionSource<IEnumerable<IDevice>>();
            NetworkScanRcpPlusDevices.NetworkScanDoneEvent handler = d => done.TrySetResult(d);
            NetworkScanRcpPlusDevices.networkScanDone += handler;
            try
            {
                typeof(DeviceTools).GetMethod("AddDevicesToDeviceManager", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static,
                    null, new[] { typeof(string[]) }, null).Invoke(null, new object[] { new[] { file } });
                NetworkScanRcpPlusDevices.Scan();
                Assert.Same(done.Task, await Task.WhenAny(done.Task, Task.Delay(30000)));
                // The Network Scan view lists the devices whose ZombieTTL lies in [-1, MaxTTL).
                var listed = (await done.Task).Where(d => d.ZombieTTL >= -1 && d.ZombieTTL < d.MaxTTL).Select(d => d.URL.ID).ToList();
                Assert.Contains("127.0.0.1:2", listed);
                Assert.Contains("127.0.0.1:3", listed);
                Assert.DoesNotContain(listed, id => id.Contains("no url"));
            }
            finally
            {
                NetworkScanRcpPlusDevices.networkScanDone -= handler;
                Britetec.VidosLite.ConfigManager.GlobalState.Instance.MainViewResource = previous;
                mainView.Dispose();
                System.IO.File.Delete(file);
            }
        }

        private static Task<ValueOptions> Request(Action<ValueOptions> send)
        {
            var tcs = new TaskCompletionSource<ValueOptions>();
            send(new ValueOptions((id, val, vo) => tcs.TrySetResult(vo)) { Sync = null });
            return tcs.Task;
        }

        [Fact]
        public async Task AnRcppDeviceConnectsReadsItsVersionsAndWritesItsName()
        {
            using (var standIn = StartStandIn())
            {
                var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
                await device.Connect();
                Assert.Equal("FakeCam", device.Name);
                Assert.Equal("F0001300", device.HWVersion);
                Assert.Equal("00000610", device.SWVersion);
                Assert.Equal(0x0610u, device.SWVersionInt);

                var written = await Request(vo => device.WriteDeviceValue("rcpp:00241431n0", "Entrance", vo));
                Assert.False(written.Error, written.ErrorMessage);
                var read = await Request(vo => device.ReadDeviceValue("rcpp:00241430n0", vo));
                Assert.False(read.Error, read.ErrorMessage);
                Assert.Equal("Entrance", device.GetDeviceValue(RcpPlusValue.GetRcppTagCode(Britetec.RcpPlus.OpCode.DId)).GetString(0));
                device.Dispose();
            }
        }

        [Fact]
        public async Task AWrongPasswordIsRefused()
        {
            using (var standIn = StartStandIn())
            {
                var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url($"rcpp://service:nope@127.0.0.1:{standIn.RcpPort}"));
                await Assert.ThrowsAnyAsync<Exception>(() => device.Connect());
                Assert.Equal(InitialValuesState.LoadFailed, device.InitialValuesState);
                Assert.True(string.IsNullOrEmpty(device.HWVersion));
                device.Dispose();
            }
        }

        [Fact]
        public void ABatchLoadOfDevicesThatAnswerAtOnceReportsDoneOnce()
        {
            // Devices still on the factory address fail their load at once, inside the batch's own loop.
            var devices = new[] { 1, 2 }.Select(n => new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url("rcpp://service:pw@" + RcppDevice.DefaultIP))).ToArray();
            var results = new System.Collections.Concurrent.ConcurrentQueue<bool>();
            var manager = new LoadInitialValuesManager();
            manager.done += ok => results.Enqueue(ok);
            manager.LoadInitialValues(devices, LoadInitialValuesMode.All);
            System.Threading.Thread.Sleep(2000);
            Assert.Equal(new[] { false }, results);
            foreach (var device in devices)
                device.Dispose();
        }

        [Fact]
        public async Task ADeviceSkippedByANewDevicesOnlyBatchDoesNotAnswerForTheNextBatch()
        {
            // A device already loaded (here failed, on the factory address) is skipped by a new-devices-only batch; its
            // next report came to the manager still and was counted for the next batch, which ended before its device.
            var skipped = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url("rcpp://service:pw@" + RcppDevice.DefaultIP));
            skipped.LoadInitialValues(LoadInitialValuesMode.All);
            using (var standIn = StartStandIn())
            {
                var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
                var results = new System.Collections.Concurrent.ConcurrentQueue<bool>();
                var manager = new LoadInitialValuesManager();
                manager.done += ok => results.Enqueue(ok);
                manager.LoadInitialValues(new[] { skipped }, LoadInitialValuesMode.NewDevicesOlny);
                for (int i = 0; i < 100 && results.IsEmpty; i++)
                    await Task.Delay(100);
                manager.LoadInitialValues(new[] { device }, LoadInitialValuesMode.All);
                skipped.LoadInitialValues(LoadInitialValuesMode.All);
                Assert.Equal(new[] { true }, results);
                for (int i = 0; i < 200 && results.Count < 2; i++)
                    await Task.Delay(100);
                Assert.Equal(2, results.Count);
                device.Dispose();
            }
            skipped.Dispose();
        }

        [Fact]
        public async Task AReloadOfTheNetworkScanLoadsTheSelectedDevicesAgain()
        {
            // Set Session Authentication ends with the view's Reload: the selected devices load again with the new credentials.
            var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url("rcpp://service:pw@127.0.0.1:1"));
            var view = new DeviceResourceView();
            var loads = 0;
            var selected = new TaskCompletionSource<bool>();
            view.selectedTargetChanged += t => { loads++; selected.TrySetResult(true); };
            try
            {
                view.Select(new Britetec.VidosLite.ConfigManager.DynLayout.IoTarget(device), "");
                Assert.Same(selected.Task, await Task.WhenAny(selected.Task, Task.Delay(20000)));
                selected = new TaskCompletionSource<bool>();
                view.Reload();
                Assert.Same(selected.Task, await Task.WhenAny(selected.Task, Task.Delay(20000)));
                Assert.Equal(2, loads);
            }
            finally
            {
                view.Shutdown();
                device.Dispose();
            }
        }
#endif
    }
}
