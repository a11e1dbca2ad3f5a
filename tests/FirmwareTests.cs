using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Britetec.RcpPlus;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Britetec.VidosLite;
using Britetec.VidosLite.ConfigManager.Components.FirmwareUpload;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.FirmwareUpload;
using Britetec.VidosLite.ConfigManager.OnlineUpdate;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Xunit;
using StandIn = DeviceStandIn.Device;

namespace ConfigManager.Tests
{
    /// <summary>
    /// Firmware upload and the maintenance actions that go to the device, against the device stand-in on 127.0.0.1.
    /// </summary>
    public class FirmwareTests
    {
        private static readonly Sanford.Threading.DelegateQueue Sync = new Sanford.Threading.DelegateQueue();

        static FirmwareTests()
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
            var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
            await device.Connect();
            return device;
        }

        /// <summary>What the stand-in holds for a value, read over its own RCP+ connection.</summary>
        internal static Task<byte[]> ReadStandIn(StandIn standIn, OpCode opCode, ushort num)
        {
            var client = new RcpClient($"rcpp://127.0.0.1:{standIn.RcpPort}", new NetworkCredential("service", "pw"));
            var tcs = new TaskCompletionSource<byte[]>();
            client.sendRequest(5000, opCode, 0, num, (o, hdr, payload) =>
            {
                var bytes = new byte[payload.available()];
                payload.read(bytes, 0, bytes.Length);
                tcs.TrySetResult(hdr.status == 0 ? bytes : null);
            }, null);
            return tcs.Task;
        }

        [Fact]
        public async Task AFirmwareFileIsUploadedToTheDeviceWhichRebootsAndIsDone()
        {
            string file = Path.Combine(Path.GetTempPath(), "fw_7_10_0076.fw");
            var content = new byte[4096];
            new byte[] { 0x00, 0x00, 0x07, 0x10 }.CopyTo(content, 12);
            File.WriteAllBytes(file, content);
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = await Connect(standIn);
                IFirmwareUpdate update = device.FirmwareUpdate;
                var states = new System.Collections.Concurrent.ConcurrentQueue<FirmwareUpdateState>();
                var done = new TaskCompletionSource<FirmwareUpdateState>();
                update.stateChanged += (u, old, state) =>
                {
                    states.Enqueue(state);
                    if (state >= FirmwareUpdateState.Done)
                        done.TrySetResult(state);
                };
                // As the upload dialog's Start hands the chosen files to the update queue, which inits and starts each device's update.
                update.Init(new FirmwareHelper(new[] { file }), false);
                update.StartUpdate();
                // The file goes to the device over HTTP (upload.htm through the RCP+ tunnel); once it is taken the device reboots,
                // and when it is up again (the boot state is polled every 10 s) the update is done.
                Assert.True(await Task.WhenAny(done.Task, Task.Delay(60000)) == done.Task, "states: " + string.Join(", ", states) + "; " + update.StateMessage);
                Assert.Equal(new[] { FirmwareUpdateState.Queued, FirmwareUpdateState.Running, FirmwareUpdateState.Booting, FirmwareUpdateState.Done }, states.ToArray());
                Assert.Equal(new Version(7, 10, 76), update.CurrentUpload);
                // The header's version bytes 00 00 07 10 are version 7.10.0000.
                Assert.Contains(":07100000<", standIn.ScanXml());

                // A second file to the same device in the same run is taken too (the upload borrowed the device's own HTTP
                // client and disposed it at its end, so the next one stopped with "Secure connection required").
                string second = Path.Combine(Path.GetTempPath(), "fw_7_20_0001.fw");
                new byte[] { 0x00, 0x00, 0x07, 0x20 }.CopyTo(content, 12);
                File.WriteAllBytes(second, content);
                done = new TaskCompletionSource<FirmwareUpdateState>();
                // Once done, the update reconnects the device after 3 s; the user starts the next one when it is back.
                for (int i = 0; i < 150 && (i < 40 || device.Status != DeviceStatus.Authenticated); i++)
                    await Task.Delay(100);
                update.ResetFinishedStates();
                update.Init(new FirmwareHelper(new[] { second }), false);
                update.StartUpdate();
                Assert.True(await Task.WhenAny(done.Task, Task.Delay(60000)) == done.Task, update.StateMessage);
                Assert.Contains(":07200000<", standIn.ScanXml());
                File.Delete(second);
                device.Dispose();
            }
            File.Delete(file);
        }

        [Fact]
        public async Task BlinkLedAndRestartGoToTheDevice()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = await Connect(standIn);
                Assert.Equal(DeviceStatus.Authenticated, device.Status);
                DeviceTools.BlinkPowerLed(new IDevice[] { device });
                DeviceTools.ResetDevice(new IDevice[] { device });
                await Task.Delay(1000);
                Assert.Equal(new byte[] { 1 }, await ReadStandIn(standIn, (OpCode)((uint)OpCode.LED_DISPLAY & ~1u), 0));
                Assert.Equal(new byte[] { 1 }, await ReadStandIn(standIn, (OpCode)0x08110030, 0));
                device.Dispose();
            }
        }

        [Fact]
        public async Task CheckForUpdatesListsTheNewerFirmwareOfTheStoreAndDownloadsAndChecksIt()
        {
            // As at the program's start: without a vdb.xml template beside it the empty one is written (else Init asks in a message box).
            Config.AbortIfSdSystemNotFound = false;
            Config.Init();
            Assert.True(Config.OpenConfigFile(Config.ConfigFile.AppConfig));
            string dir = Path.Combine(Path.GetTempPath(), "store_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The check looks at cameras only: the camera stand-in is a CPP4 camera.
            using (var store = DownloadStore.Store.Start(new[] { "--dir", dir }))
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", CameraData }))
            {
                var device = await Connect(standIn);
                device.CreateNewDeviceType();
                Version current = new Version(device.RcppDeviceClass.SWVersionHR);
                string newer = $"{current.Major}.{current.Minor + 1:00}.0001";
                string name = $"{device.TypeInfo.PlatformGuiString}_FW_{newer}.fw";
                File.WriteAllBytes(Path.Combine(dir, name), new byte[2048]);
                string downloaded = Path.Combine(Config.GetFirmwareFilesPath(), name);
                File.Delete(downloaded);
                Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OnlineUpdate/FirmwareServerUrl", $"http://127.0.0.1:{store.Port}");

                // As in the program, the device manager posts to a window's message loop (the main window's there). The loop
                // ends with the window: here, Application.Run(window) did not return after the close (nor after ExitThread),
                // and its loop went on reading the display's events beside the later tests' windows.
                Form window = null;
                var ui = new Thread(() => { window = new Form(); window.HandleCreated += (s, e) => DeviceManager.SynchronizingObject = window; window.Show(); while (!window.IsDisposed) { Application.DoEvents(); Thread.Sleep(10); } }) { IsBackground = true };
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                for (int i = 0; i < 100 && !(window?.IsHandleCreated ?? false); i++)
                    await Task.Delay(100);
                await Task.Delay(200);

                CheckDeviceFirmwareUpdate.Check(new IDevice[] { device });
                // The list of updates comes up on the device manager's thread; its Update button starts the download.
                TreeViewDialog list = (TreeViewDialog)await OpenForm(f => f is TreeViewDialog);
                string[] row = (string[])list.Invoke(new Func<string[]>(() => Enumerable.Range(0, 4).Select(i => ((DBTreeListViewNode)list.TreeListView.Nodes[0]).GetCellInfo(i).Text).ToArray()));
                Assert.Equal(new[] { device.Name, "127.0.0.1", device.RcppDeviceClass.SWVersionHR, newer }, row);
                list.Invoke(new System.Action(() => list.ButtonCopy.PerformClick()));

                // The file is downloaded into the firmware folder and its SHA-256 checked against the list.
                ProgressDialog progress = (ProgressDialog)await OpenForm(f => f is ProgressDialog);
                string text = null;
                for (int i = 0; i < 100 && text != "Download completed"; i++, await Task.Delay(100))
                    text = (string)progress.Invoke(new Func<string>(() => progress.DisplayText));
                Assert.Equal("Download completed", text);
                Assert.Equal(new byte[2048], File.ReadAllBytes(downloaded));
                progress.Invoke(new System.Action(progress.Close));
                window.Invoke(new System.Action(window.Close));
                ui.Join(TimeSpan.FromSeconds(10));
                DeviceManager.SynchronizingObject = Sync;
                device.Dispose();
            }
            Directory.Delete(dir, true);
        }

        /// <summary>A firmware file as FirmwareUpload/FirmwareFileRcpp.cs reads it: one 1024-byte header (magic at 0 and 1020,
        /// target, version, content length), then the content.</summary>
        internal static string FirmwareFile(string dir, string name, uint target, byte[] version)
        {
            var header = new byte[1024];
            new byte[] { 0x10, 0x12, 0x20, 0x03, (byte)(target >> 24), (byte)(target >> 16), (byte)(target >> 8), (byte)target }.CopyTo(header, 0);
            version.CopyTo(header, 12);
            new byte[] { 0, 0, 4, 0 }.CopyTo(header, 16);
            new byte[] { 0x10, 0x12, 0x20, 0x03 }.CopyTo(header, 1020);
            string file = Path.Combine(dir, name);
            File.WriteAllBytes(file, header.Concat(new byte[1024]).ToArray());
            return file;
        }

        private static string CameraData => string.Join(",", new[] { "device.txt", "cpp4camera.txt" }.Select(f => Path.Combine(Path.GetDirectoryName(typeof(StandIn).Assembly.Location), f)));

        [Fact]
        public async Task AFirmwareFileGoesToTwoDevicesAndAFileThatIsNotFirmwareIsRefusedForACamera()
        {
            string dir = Path.Combine(Path.GetTempPath(), "fw_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Target 0x103 (Ambarella A5), version 0.02.0200.
            string firmware = FirmwareFile(dir, "cpp4.fw", 0x103, new byte[] { 0x00, 0x02, 0x00, 0x02 });
            string notFirmware = Path.Combine(dir, "notes.fw");
            File.WriteAllText(notFirmware, "not firmware");
            using (var first = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            using (var second = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            using (var camera = StandIn.Start(new[] { "--user", "service", "--password", "pw", "--data", CameraData }))
            {
                // As the upload dialog's Start with "Check firmware compatibility".
                var devices = new[] { await Connect(first), await Connect(second) };
                var done = devices.Select(d =>
                {
                    var tcs = new TaskCompletionSource<FirmwareUpdateState>();
                    d.FirmwareUpdate.stateChanged += (u, old, state) => { if (state >= FirmwareUpdateState.Done) tcs.TrySetResult(state); };
                    return tcs.Task;
                }).ToArray();
                foreach (var d in devices)
                {
                    d.FirmwareUpdate.Init(new FirmwareHelper(new[] { firmware }), true);
                    d.FirmwareUpdate.StartUpdate();
                }
                // Each device takes the file, reboots and reports the header's version, so the update is done.
                Task all = Task.WhenAll(done);
                Assert.True(await Task.WhenAny(all, Task.Delay(45000)) == all, string.Join("; ", devices.Select(d => d.FirmwareUpdate.StateMessage)));
                Assert.All(done, t => Assert.Equal(FirmwareUpdateState.Done, t.Result));
                Assert.Contains(":00020200<", first.ScanXml());
                Assert.Contains(":00020200<", second.ScanXml());

                // For a camera the file's header is checked against the camera's platform: a file that is not firmware is refused.
                var cameraDevice = await Connect(camera);
                cameraDevice.CreateNewDeviceType();
                string refusal = null;
                cameraDevice.FirmwareUpdate.updateMessage += (u, state, message, tooltip) => refusal = message + ": " + tooltip;
                cameraDevice.FirmwareUpdate.Init(new FirmwareHelper(new[] { notFirmware }), true);
                Assert.Equal(FirmwareUpdateState.Error, cameraDevice.FirmwareUpdate.State);
                Assert.Equal("No updates detected: Firmware files for the device platform  not found", refusal);
                // The upload dialog's row shows the state with its reason.
                using (var dialog = new FirmwareUploadDialog(new IDevice[] { cameraDevice }, new[] { notFirmware }))
                    Assert.Equal("Firmware update error: No updates detected", dialog.Controls.OfType<ListView>().Single().Items[0].SubItems[3].Text);
                foreach (var d in devices.Append(cameraDevice))
                    d.Dispose();
            }
            Directory.Delete(dir, true);
        }

        private static async Task<Form> OpenForm(Func<Form, bool> match)
        {
            for (int i = 0; i < 100; i++, await Task.Delay(100))
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(match);
                // Not while Mono still makes its handle: InvokeRequired is false then, and Invoke would run here.
                if (form != null && form.IsHandleCreated && form.InvokeRequired)
                    return form;
            }
            throw new TimeoutException("no such window; open: " + string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.Text)));
        }
    }
}
