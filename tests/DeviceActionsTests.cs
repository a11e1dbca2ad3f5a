using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
#if DEVICES_IN_BUILD
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using StandIn = DeviceStandIn.Device;
#endif

namespace ConfigManager.Tests
{
    /// <summary>
    /// The device actions of the tree's context menu, the toolbar and the Tools menu
    /// against the device stand-in on 127.0.0.1.
    /// </summary>
    public class DeviceActionsTests
    {
#if DEVICES_IN_BUILD
        private static readonly Sanford.Threading.DelegateQueue Sync = new Sanford.Threading.DelegateQueue();

        static DeviceActionsTests()
        {
            if (DeviceTypes.DeviceTypeInfo.Count == 0)
            {
                DeviceTypes.Init();
            }
            DeviceManager.Init(Sync);
            CMSecurity.EncryptConnection = CMSecurity.EncryptionEn.Optional;
        }

        private static async Task<RcppDevice> Connect(StandIn standIn)
        {
            var device = new RcppDevice(DeviceTypes.GetDeviceType(0xF0001300, 0, 0, null), "", new Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
            await device.Connect();
            return device;
        }

        [Fact]
        public async Task TheHealthMonitorReadsCpuLoadLinkAndThroughputOfTheDevice()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = await Connect(standIn);
                var monitor = new DevSysMonitor();
                var cpu = new TaskCompletionSource<int[]>();
                var link = new TaskCompletionSource<int>();
                var throughput = new TaskCompletionSource<int[]>();
                monitor.cpuLoadChanged += (index, idle, coder, vca) => cpu.TrySetResult(new[] { index, idle, coder, vca });
                monitor.ethLinkStatusChanged += (index, status) => link.TrySetResult(status);
                monitor.ethLinkTroughputChanged += (index, down, up) => throughput.TrySetResult(new[] { down, up });
                monitor.SetDevice(device);
                Assert.Same(device, monitor.Device);
                monitor.Start();
                var all = Task.WhenAll(cpu.Task, link.Task, throughput.Task);
                Assert.Same(all, await Task.WhenAny(all, Task.Delay(15000)));
                monitor.ReleaseDevice();
                // device.txt: one CPU idle 0x28, coder 0x1E, VCA 0x0A; link 4; 25 Mbit/s down, 40 Mbit/s up.
                Assert.Equal(new[] { 1, 0x28, 0x1E, 0x0A }, await cpu.Task);
                Assert.Equal(4, await link.Task);
                Assert.Equal(new[] { 0x8019, 0x8028 }, await throughput.Task);
                device.Dispose();
            }
        }

        [Fact]
        public async Task ShowInWebBrowserOpensTheDevicesOwnHttpAddress()
        {
            // Show in Web Browser hands device.HttpUrl (plus a path) to Process.Start. Without a known HTTP port it is
            // the RCP+ port (a device serves both on one port); the scan reply gives the stand-in's own HTTP port.
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = await Connect(standIn);
                Assert.Equal($"http://127.0.0.1:{standIn.RcpPort}", device.HttpUrl.TrimEnd('/'));
                device.XmlDeviceDetails = XmlDeviceDetails.ParseXmlDeviceDetails(standIn.ScanXml());
                Assert.Equal($"http://127.0.0.1:{standIn.HttpPort}", device.HttpUrl.TrimEnd('/'));
                device.Dispose();
            }
        }

        [Fact]
        public async Task BlinkLedWritesTheLedDisplayOfAnAuthenticatedDevice()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = await Connect(standIn);
                Assert.Equal(DeviceStatus.Authenticated, device.Status);
                DeviceTools.BlinkPowerLed(new IDevice[] { device });
                var read = new TaskCompletionSource<object>();
                // The stand-in keeps the write, so reading the same value (hardware scope 0) gives what Blink LED wrote.
                device.ReadDeviceValue((Britetec.RcpPlus.OpCode)0xF0AB0130u, 0,
                    new ValueOptions((id, val, vo) => read.TrySetResult(vo.Error ? null : val)) { Sync = null });
                Assert.Same(read.Task, await Task.WhenAny(read.Task, Task.Delay(10000)));
                Assert.Equal(Convert.ToByte(1), Convert.ToByte(await read.Task));
                device.Dispose();
            }
        }

        [Fact]
        public void TheLiveVideoDialogOffersItsVideoContextMenu()
        {
            // The dialog's only controls are the video area's context menu (freeze, audio, camera control).
            var device = new RcppDevice(DeviceTypes.GetDeviceType(0xF0009100, 0, 0, null), "", new Url("rcpp://service:pw@127.0.0.1:1"));
            using (var dialog = new Britetec.VidosLite.ConfigManager.Dialogs.LiveVideoDialog(device, 1, Britetec.VidosLite.ConfigManager.Dialogs.LiveVideoDialog.EncoderType.One, false))
            {
                var video = Assert.IsType<Britetec.VidosLite.ConfigManager.Controls.LiveVideo>(Assert.Single(dialog.Controls.Cast<System.Windows.Forms.Control>()));
                Assert.True(video.ContextMenuEnabled);
            }
            device.Dispose();
        }

        [Fact]
        public async Task SnapshotScanFindsTheVideoInputsACameraReportsAtConnect()
        {
            // The scan makes one snapshot per Capabilities.VideoInputCount, which the capability list read at connect gives.
            string dir = System.IO.Path.GetDirectoryName(typeof(StandIn).Assembly.Location);
            string data = System.IO.Path.Combine(dir, "device.txt") + "," + System.IO.Path.Combine(dir, "camera.txt");
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", data }))
            {
                var device = await Connect(standIn);
                for (int i = 0; i < 100 && device.Capabilities.VideoInputCount == 0; i++)
                    await Task.Delay(100);
                Assert.Equal(1, device.Capabilities.VideoInputCount);
                device.Dispose();
            }
        }

        [Fact]
        public async Task TheHealthMonitorsRecordingFiguresComeFromTheRecordingManager()
        {
            // The monitor's recording bar counts the lines the recording manager reads as running (camera.txt: recording 1).
            string dir = System.IO.Path.GetDirectoryName(typeof(StandIn).Assembly.Location);
            string data = System.IO.Path.Combine(dir, "device.txt") + "," + System.IO.Path.Combine(dir, "camera.txt");
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", data }))
            {
                var device = await Connect(standIn);
                device.RecordingManager.Init(device);
                for (int i = 0; i < 100 && !device.RecordingManager.RecordingRunning(0, 1); i++)
                    await Task.Delay(100);
                Assert.True(device.RecordingManager.RecordingRunning(0, 1));
                Assert.False(device.RecordingManager.RecordingRunning(1, 1));
                device.Dispose();
            }
        }

        [Fact]
        public async Task TheDefaultPingOfAReadyDeviceAnswersTrue()
        {
            // The rediscovery after a network change (DeviceDiscover) pings with the default protocol until the
            // answer is true; the stand-in reports the ready value 100 (09E30830).
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = await Connect(standIn);
                var answer = new TaskCompletionSource<object>();
                device.Ping(PingProtocolEn.Default, new ValueOptions((id, val, vo) => answer.TrySetResult(val), null) { ReadTimeout = 5000 });
                Assert.Same(answer.Task, await Task.WhenAny(answer.Task, Task.Delay(10000)));
                Assert.Equal(true, await answer.Task);
                device.Dispose();
            }
        }

        [Fact]
        public void TheDisplayStampingLogoIsResizedFromTheCopyOfItsPicture()
        {
            // The upload resizes a copy of the file's picture, which has 0 dpi under Mono (SetResolution refused it).
            using (var picture = new System.Drawing.Bitmap(200, 150))
            using (var copy = new System.Drawing.Bitmap(picture))
            using (var logo = CMImageConverter.Resize(copy, 128, 128))
            {
                Assert.Equal(new System.Drawing.Size(128, 96), logo.Size);
            }
        }

        [Fact]
        public void TheNetworkSettingsDialogsDhcpBoxIsChosenByAClick()
        {
            // The DHCP box has AutoCheck off; the kit's box turns on the click, and the address fields go off.
            var device = new RcppDevice(DeviceTypes.GetDeviceType(0xF0009100, 0, 0, null), "", new Url("rcpp://service:pw@127.0.0.1:1"));
            using (var dialog = new DeviceNetworkSettingsDialog(new System.Collections.ArrayList { device }))
            {
                var controls = dialog.Controls.Cast<System.Windows.Forms.Control>().ToList();
                var dhcp = (System.Windows.Forms.CheckBox)controls.Single(c => c.Name == "m_checkBoxDHCP");
                Assert.False(dhcp.AutoCheck);
                Assert.False(dhcp.Checked);
                typeof(System.Windows.Forms.Control).GetMethod("OnClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(dhcp, new object[] { EventArgs.Empty });
                Assert.True(dhcp.Checked);
                Assert.All(controls.OfType<Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox>().Where(c => c.Name != "m_labelMsg"), c => Assert.False(c.Enabled));
            }
            device.Dispose();
        }

        [Fact]
        public async Task ThePtzDomesLiveVideoOffersTheCameraControl()
        {
            // PTZ: ptzcamera.txt's hardware version is a PTZ type of the device type table, so the device counts as a
            // PTZ camera and its live video's context menu offers "Camera control..." (which opens the PTZ control dialog).
            string dir = System.IO.Path.GetDirectoryName(typeof(StandIn).Assembly.Location);
            string data = string.Join(",", new[] { "device.txt", "camera.txt", "ptzcamera.txt" }.Select(f => System.IO.Path.Combine(dir, f)));
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", data }))
            {
                var device = await Connect(standIn);
                for (int i = 0; i < 100 && !device.IsPTZCamera; i++)
                    await Task.Delay(100);
                Assert.True(device.IsPTZCamera);
                using (var dialog = new Britetec.VidosLite.ConfigManager.Dialogs.LiveVideoDialog(device, 1, Britetec.VidosLite.ConfigManager.Dialogs.LiveVideoDialog.EncoderType.One, false))
                {
                    var video = dialog.Controls.OfType<Britetec.VidosLite.ConfigManager.Controls.LiveVideo>().Single();
                    var menu = (System.Windows.Forms.ContextMenuStrip)typeof(Britetec.VidosLite.ConfigManager.Controls.LiveVideo)
                        .GetField("m_menu", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(video);
                    Assert.Contains(menu.Items.Cast<System.Windows.Forms.ToolStripItem>(), item => item.Text == Britetec.VidosLite.ConfigManager.Dialogs.LiveVideoDialog.CameraControl && item.Enabled);
                }
                device.Dispose();
            }
        }
#endif
    }
}
