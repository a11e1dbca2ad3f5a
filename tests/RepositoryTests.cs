using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Britetec.SystemData;
using Britetec.VidosLite;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Components;
using Britetec.VidosLite.ConfigManager.Components.Repository;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using StandIn = DeviceStandIn.Device;

namespace ConfigManager.Tests
{
    /// <summary>
    /// The configuration repository against the device stand-in on 127.0.0.1: a backup (settings image,
    /// settings snapshot, meta_data.info), reading it back and comparing it with the device; and the
    /// export of the device database as a password-protected file.
    /// </summary>
    public class RepositoryTests : IDisposable
    {
        private static readonly Sanford.Threading.DelegateQueue Sync = new Sanford.Threading.DelegateQueue();
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "repo_" + Guid.NewGuid().ToString("N"));

        static RepositoryTests()
        {
            if (DeviceTypes.DeviceTypeInfo.Count == 0)
            {
                DeviceTypes.Init();
            }
            DeviceManager.Init(Sync);
            CMSecurity.EncryptConnection = CMSecurity.EncryptionEn.Optional;
            ConfigXmlCollectionFactory.Instance.LoadAll();
        }

        public RepositoryTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            SystemConfigCollection.ReplaceRootServerAndConnect(null, false);
            SystemDataFileClient.Password = new SecureString();
            SystemDataFileClient.OnPasswordRequest = null;
            Directory.Delete(m_dir, true);
        }

        private static async Task<RcppDevice> Connect(StandIn standIn)
        {
            var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
            await device.Connect();
            return device;
        }

        /// <summary> The backup of one device as the backup dialog makes it (DownloadToRepoDialog steps 2 to 4 and its save). </summary>
        private async Task<BackupData> BackUp(IDevice device)
        {
            var backup = new BackupData(m_dir);
            var settings = new SettingsBackup(backup.Directory, device, CancellationToken.None);
            string image = UploadDialog.RtcImage.GetTargetFileName(device);
            backup.Add(new DeviceBackupData(backup.Directory, device, image, UploadDialog.RtcImage.GetImageType(device), settings));

            var downloaded = new TaskCompletionSource<AdvHttpClientResponse>();
            new HttpFileTransferRequest(device.HttpUrl, UploadDialog.RtcImage.GetRemoteFileName(device.RcppDeviceClass, out _), device)
                .Send(CancellationToken.None, 10, r => { if (r.Completed) downloaded.TrySetResult(r); },
                    new FileStream(Path.Combine(backup.Directory, image), FileMode.Create, FileAccess.ReadWrite));
            AdvHttpClientResponse response = await downloaded.Task;
            Assert.False(response.Error, response.ErrorMessage);
            Assert.True(response.ValidFileStream(out _));

            await settings.CreateTask(CancellationToken.None);
            backup.DeviceCount++;
            backup.Message = "before the change";
            Assert.True(backup.Save());
            return backup;
        }

        [Fact]
        public async Task ABackupWritesTheSettingsImageTheSnapshotAndTheMetaData()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = await Connect(standIn);
                BackupData backup = await BackUp(device);

                string[] files = Directory.GetFiles(backup.Directory).Select(Path.GetFileName).ToArray();
                Assert.Contains("meta_data.info", files);
                Assert.Contains(SettingsBackup.GetFileName(device), files);
                Assert.Contains(UploadDialog.RtcImage.GetTargetFileName(device), files);
                Assert.StartsWith("<rtc>", File.ReadAllText(Path.Combine(backup.Directory, UploadDialog.RtcImage.GetTargetFileName(device))));
                device.Dispose();
            }
        }

        [Fact]
        public async Task TheBackupReadBackShowsTheUnitNameChangedSinceOnTheDevice()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = await Connect(standIn);
                string directory = (await BackUp(device)).Directory;
                var written = new TaskCompletionSource<ValueOptions>();
                device.WriteDeviceValue("rcpp:00241431n0", "Changed", new ValueOptions((id, val, vo) => written.TrySetResult(vo)) { Sync = null });
                Assert.False((await written.Task).Error);

                // The repository reads the folder back; its snapshot is compared with the device's current settings.
                Assert.True(BackupData.TryReadDir(directory, out BackupData read));
                Assert.Equal("before the change", read.Message);
                Assert.True(read.TryGetByDevice(device, out DeviceBackupData data));
                Assert.True(data.HasRCT);
                Assert.True(data.TryGetSettings(out SettingsSnap old));
                var current = await new SettingsBackup(null, device, CancellationToken.None).CreateTask(CancellationToken.None);
                // Compare restore points (the list's newer one first) makes this restore point's snapshot the second side once.
                ConfigDiffrence.Compare(device, current.Settings, old, "newer", "backup", out _);
                var diffs = ConfigDiffrence.Compare(device, old, current.Settings, "backup", "current", out bool missing);
                Assert.False(missing);
                ConfigDiffrence unitName = Assert.Single(diffs);
                Assert.EndsWith("UnitName", unitName.AbosluteCID);
                Assert.Equal("Changed", unitName.ValueRevB);
                Assert.NotEqual("Changed", unitName.ValueRevA);
                device.Dispose();
            }
        }

        [Fact]
        public void TheDeviceDatabaseIsExportedAsAPasswordProtectedFileAndReadBack()
        {
            var typeOfStart = typeof(CommandLineOptions).Assembly.GetType("Britetec.VidosLite.ConfigManager.MainStartup");
            typeOfStart.GetField("Options").SetValue(null, new CommandLineOptions());
            var systemConfig = new SystemConfig(Path.Combine(m_dir, "vdb.xml"));
            SystemConfigCollection.ReplaceRootServerAndConnect(systemConfig, true);
            systemConfig.SetValue("/system/devices/device[@id='dev1']", "<device id='dev1'><url>rcpp://service:pw1@127.0.0.1</url><name>Cam 1</name><group></group></device>");

            // As File › Export VDB: the file client of the open database writes the file with the password entered.
            var client = SystemDataFileClient.theSystemDatabase;
            string export = Path.Combine(m_dir, "export.xml");
            client.Export(export, SecureStringTools.SecureString("exported"));
            SystemConfigCollection.ReplaceRootServerAndConnect(null, false);
            Assert.Equal((byte)'P', File.ReadAllBytes(export)[5]);

            SystemDataFileClient.OnPasswordRequest = check => check(SecureStringTools.SecureString("exported"));
            var reopened = new SystemConfig(export);
            SystemConfigCollection.ReplaceRootServerAndConnect(reopened, true);
            Assert.True(reopened.IsDBOpen);
            Assert.Equal("Cam 1", reopened.SCDeviceCollection["dev1"].Name);
        }
    }
}
