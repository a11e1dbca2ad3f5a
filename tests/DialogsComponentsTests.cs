using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
#if X509_READER
using System.Security.Cryptography.X509Certificates;
using Britetec.VidosLite;
using Britetec.VidosLite.ConfigManager.Certificates;
using Britetec.VidosLite.ConfigManager.Utility;
#endif
#if PA_IMPORT
using System.Xml;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Dialogs.ProjectAssistant;
#endif
#if BACKUP_NAMING
using Britetec.VidosLite.ConfigManager.Components.Repository;
#endif
#if LIST_DIALOG
using Britetec.VidosLite.ConfigManager.Dialogs;
#endif

namespace ConfigManager.Tests
{
    /// <summary>
    /// Dialogs, components and certificates: reading certificate files for upload, the names of
    /// backups, reading Project Assistant project files, and a list dialog shown under Xvfb.
    /// Each group compiles once its program files are in the build (see Tests.csproj).
    /// </summary>
    public class DialogsComponentsTests
    {
        private const string CertificatePem =
            "-----BEGIN CERTIFICATE-----\n" +
            "MIIBejCCASGgAwIBAgIUIxipL1/wf+EztQqBLUumyM1ld9cwCgYIKoZIzj0EAwIw\n" +
            "EzERMA8GA1UEAwwIY2FtLXRlc3QwHhcNMjYxMjEzMTYwODU1WhcNMzYxMjEwMTYw\n" +
            "ODU1WjATMREwDwYDVQQDDAhjYW0tdGVzdDBZMBMGByqGSM49AgEGCCqGSM49AwEH\n" +
            "A0IABIfbehv+Q3HlFxfJs/Buv7fCKp7bJ1NNQxftWH4p+/YMS5WsuaBSfSPMu682\n" +
            "ocpg26PyjQOpMi3pu8cbt/iJ7tejUzBRMB0GA1UdDgQWBBTY83r0cXQrVcN8Q8W3\n" +
            "mln4/DGU+DAfBgNVHSMEGDAWgBTY83r0cXQrVcN8Q8W3mln4/DGU+DAPBgNVHRMB\n" +
            "Af8EBTADAQH/MAoGCCqGSM49BAMCA0cAMEQCIDB4EALP+amKi/KP8oxEfMlnsMRh\n" +
            "W+DRl2fgcPTVAQC6AiBzvtgc5dTnS3tKgJfg13xSWxlMeZhV8bGDZIiaw43/kw==\n" +
            "-----END CERTIFICATE-----\n";

        private const string KeyPem =
            "-----BEGIN PRIVATE KEY-----\n" +
            "MIGHAgEAMBMGByqGSM49AgEGCCqGSM49AwEHBG0wawIBAQQgotrod3gd1gc0iwVm\n" +
            "D80/HaeGdA3/WvmkdmwJ2pR7fwShRANCAASH23ob/kNx5RcXybPwbr+3wiqe2ydT\n" +
            "TUMX7Vh+Kfv2DEuVrLmgUn0jzLuvNqHKYNuj8o0DqTIt6bvHG7f4ie7X\n" +
            "-----END PRIVATE KEY-----\n";

        private static string TempFile(string name, byte[] content)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "_" + name);
            File.WriteAllBytes(path, content);
            return path;
        }

#if X509_READER
        [Fact]
        public void X509Reader_ReadsTheItemsOfACertificateList()
        {
            var reader = X509Reader.ReadContent(CertificatePem + KeyPem, "cam", true);

            Assert.True(reader.HasCertificate);
            Assert.True(reader.HasPrivateKey);
            Assert.False(reader.IsKeyEncrypted);
            Assert.False(reader.IsSigningRequest);
            Assert.Equal("cam", reader.CertificateLabel);
            Assert.Contains("CN=cam-test", reader.Certificate.Subject);
            string items = reader.GetAllItemsBase64();
            Assert.True(items.IndexOf("BEGIN CERTIFICATE") < items.IndexOf("BEGIN PRIVATE KEY"));
        }

        [Fact]
        public void X509Reader_LeavesThePrivateKeyOutWhenNotUploaded()
        {
            var reader = X509Reader.ReadContent(KeyPem + CertificatePem, "cam", false);

            Assert.True(reader.HasCertificate);
            Assert.False(reader.HasPrivateKey);
            Assert.DoesNotContain("PRIVATE KEY", reader.GetAllItemsBase64());
        }

        [Fact]
        public void X509Reader_ReadsADerCertificateFileUnderItsFileName()
        {
            string base64 = string.Concat(CertificatePem.Split('\n').Where(l => !l.StartsWith("-----")));
            string path = TempFile("device.cer", Convert.FromBase64String(base64));
            var reader = new X509Reader();

            Assert.True(reader.ReadFile(path, true));
            Assert.True(reader.HasCertificate);
            Assert.EndsWith("device", reader.CertificateLabel);
            Assert.StartsWith("-----BEGIN CERTIFICATE-----\r\n", reader.GetAllItemsBase64());
        }

        [Fact]
        public void CertificateCache_StoresALoadedCertificateInTheCertificatesFolder()
        {
            string base64 = string.Concat(CertificatePem.Split('\n').Where(l => !l.StartsWith("-----")));
            Directory.CreateDirectory(Config.GetCertificatesPath());

            CertificateCache.AddToCache(new X509Certificate2(Convert.FromBase64String(base64)));

            Assert.NotEmpty(Directory.GetFiles(Config.GetCertificatesPath(), "cam-test_*.crt"));
        }

        [Fact]
        public void CertificateList_ShowsTheExpiryAsMonthDayYear()
        {
            Assert.Equal("12.10.2036", Britetec.VidosLite.ConfigManager.RcppTools.ConfCertificateListItem.GetNotAfterHR("361210160855Z"));
        }
#endif

#if BACKUP_NAMING
        [Fact]
        public void Backup_FolderIsNamedByTimeAndImageNameCarriesDeviceAndVersion()
        {
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var backup = new BackupData(root);

            Assert.Equal(root + "/" + backup.DateTime.ToString(BackupData.DateTimeFormat), backup.Directory);
            Assert.True(Directory.Exists(backup.Directory));

            string image = TempFile("192.168.0.10_hid1A_sv07000123_.ct", new byte[] { 0x50, 0x4B, 0x03, 0x04, 0 });
            // The type table the name's hardware id is looked up in; the main window fills it at start.
            Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceTypes.Init();
            Assert.True(UploadDialog.RtcImage.TryParseFileName(image, Path.GetFileName(image).Substring(33), out string urlID,
                out _, out string swID, out _, out var type));
            Assert.Equal("192.168.0.10", urlID);
            Assert.Equal("07000123", swID);
            Assert.Equal(RtcImageType.Plain, type);
            Assert.False(UploadDialog.RtcImage.TryParseFileName(image, "192.168.0.10_notes.txt", out _, out _, out _, out _, out _));
        }
#endif

#if PA_IMPORT
        private const string ProjectXml =
            "<Project name=\"Site A\">" +
            "<Device ip=\"192.168.0.20\" name=\"Entrance\" mac=\"00-07-5F-00-00-01\" password=\"pw\" dhcp=\"false\" sealDateTime=\"5\" sealRandom=\"7\"/>" +
            "<Device mac=\"00-07-5F-00-00-02\" dhcp=\"true\"/>" +
            "</Project>";

        /// <summary> The encrypted form: salt, IV, AES-256-CBC with a PBKDF2 key. </summary>
        private static byte[] Encrypt(string text, string password)
        {
            byte[] salt = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            using (var aes = Aes.Create())
            using (var key = new Rfc2898DeriveBytes(password, salt, 10000))
            {
                aes.Key = key.GetBytes(32);
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(text);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                return salt.Concat(aes.IV).Concat(cipher).ToArray();
            }
        }

        [Fact]
        public void ProjectAssistantFile_PlainProjectGivesItsDevices()
        {
            string file = TempFile("site.bpassist", Encoding.UTF8.GetBytes(ProjectXml));

            Assert.Equal(PAImporter.PAImportResult.Success, new PAImporter().Import(file, string.Empty, out XmlDocument xml, out string error));
            var project = new PaProject(xml, file, new DBTreeListViewNode("site", "site"));

            Assert.Equal("Site A", project.Name);
            Assert.Equal(2, project.Devices.Count);
            Assert.Equal("192.168.0.20", project.Devices[0].IP);
            Assert.Equal(2, project.Devices[0].Password.Length);
            Assert.Equal(7u, project.Devices[0].SealRandom);
            Assert.True(project.Devices[1].OverDHCP);
            Assert.Equal(string.Empty, project.Devices[1].IP);
        }

        [Fact]
        public void ProjectAssistantFile_EncryptedProjectNeedsItsPassword()
        {
            string file = TempFile("secret.bpassist", Encrypt(ProjectXml.Replace(" name=\"Site A\"", string.Empty), "s3cret"));
            var importer = new PAImporter();

            Assert.Equal(PAImporter.PAImportResult.DecryptionError, importer.Import(file, "wrong", out XmlDocument xml, out string error));
            Assert.Null(xml);
            Assert.Equal(PAImporter.PAImportResult.Success, importer.Import(file, "s3cret", out xml, out error));
            Assert.Equal(Path.GetFileNameWithoutExtension(file), new PaProject(xml, file, new DBTreeListViewNode("p", "p")).Name);
            Assert.Equal(PAImporter.PAImportResult.FileError, importer.Import(file + ".missing", "s3cret", out xml, out error));
        }
#endif

#if LIST_DIALOG
        [Fact]
        public void ListDialog_OkReturnsTheKeysOfTheSelectedEntries()
        {
            Exception failure = null;
            var thread = new Thread(() =>
            {
                try
                {
                    using (var dialog = new ListDialog())
                    {
                        dialog.SelectionMode = SelectionMode.MultiExtended;
                        dialog.Add(3, "Wed");
                        dialog.Add(5, "Fri");
                        dialog.Add(6, "Sat");
                        DialogResult result = DialogResult.None;
                        dialog.Shown += (s, e) =>
                        {
                            var list = dialog.Controls.OfType<ListBox>().Single();
                            Assert.False(dialog.ButtonOK.Enabled);
                            list.SetSelected(0, true);
                            list.SetSelected(2, true);
                            Assert.True(dialog.ButtonOK.Enabled);
                            dialog.ButtonOK.PerformClick();
                        };
                        result = dialog.ShowDialog();

                        Assert.Equal(DialogResult.OK, result);
                        Assert.Equal(new object[] { 3, 6 }, dialog.SelectedItems.Keys.ToArray());
                        Assert.Equal("Sat", dialog.SelectedItems[6]);
                    }
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null)
                throw new Exception(failure.Message, failure);
        }
#endif

        [Fact]
        public void TheCustomListViewDrawsItsHeaderUnderMono()
        {
            Exception failure = null;
            var thread = new Thread(() =>
            {
                try
                {
                    using (var form = new Form { Size = new System.Drawing.Size(400, 300) })
                    {
                        var list = new Britetec.VidosLite.ConfigManager.Dialogs.IxdalinCustomListView { View = View.Details, Dock = DockStyle.Fill };
                        list.Columns.Add("Name", 100);
                        list.Columns.Add("Value", 100);
                        list.Items.Add(new ListViewItem(new[] { "Name", "FakeCam" }));
                        form.Controls.Add(list);
                        bool headerDrawn = false;
                        list.DrawColumnHeader += (s, e) => headerDrawn |= e.ColumnIndex == 1;
                        form.Show();
                        for (int i = 0; i < 100 && !headerDrawn; i++)
                        {
                            Application.DoEvents();
                            Thread.Sleep(10);
                        }
                        Assert.True(headerDrawn, "The last header was not drawn");
                    }
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(30000));
            Assert.Null(failure);
        }

        /// <summary>
        /// The message list (devices already in the database, values not imported) opens and closes with OK
        /// (its Load called kernel32 Beep, which Mono lacks).
        /// </summary>
        [Fact]
        public void TheMessageListDialogOpensUnderMono()
        {
            Exception failure = null;
            var thread = new Thread(() =>
            {
                try
                {
                    var items = new System.Collections.Specialized.StringCollection { "Device with URL rcpp://127.0.0.1:1 is already in the database" };
                    using (var dialog = new Britetec.VidosLite.ConfigManager.Dialogs.MsgListDialog("List of warnings:", "", items, "Warning", MessageBoxButtons.OK))
                    {
                        dialog.Shown += (s, e) => dialog.Controls.OfType<Button>().Single(b => b.Visible && b.Text == "OK").PerformClick();
                        Assert.Equal(DialogResult.OK, dialog.ShowDialog());
                    }
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(30000));
            Assert.Null(failure);
        }

        /// <summary>
        /// The box of a Project Assistant file that cannot be read offers Abort, Retry and Ignore (it had no button).
        /// </summary>
        [Fact]
        public void TheMessageBoxOffersAbortRetryAndIgnore()
        {
            using (var dialog = new Britetec.VidosLite.ConfigManager.Dialogs.MessageIxdalinDialog("File x.bpassist\nInvalid file format", "Import not successful", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Warning))
            {
                Assert.Equal(new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore },
                    dialog.Controls.OfType<Button>().OrderBy(b => b.Left).Select(b => b.DialogResult).ToArray());
            }
        }

        /// <summary>
        /// A node with a child dragged from one tree of the double tree editor to the other (no handler of its own for the
        /// drop) lands there with its child.
        /// </summary>
        [Fact]
        public void ANodeDraggedToTheOtherTreeKeepsItsChildren()
        {
            var editor = new Britetec.VidosLite.ConfigManager.Controls.DoubleTreeEditor(
                new Britetec.VidosLite.ConfigManager.Controls.DoubleTreeEditor.InitialParams(Britetec.VidosLite.ConfigManager.Controls.DoubleTreeEditor.ControlCapabilitiesEn.CreateLabel),
                new Britetec.VidosLite.ConfigManager.Controls.DoubleTreeEditor.InitialParams(Britetec.VidosLite.ConfigManager.Controls.DoubleTreeEditor.ControlCapabilitiesEn.CreateLabel));
            var group = new Britetec.VidosLite.ConfigManager.Collections.CNode("Group", "g1");
            group.AddChild(new Britetec.VidosLite.ConfigManager.Collections.CNode("Cam 1", "c1"));
            editor.TreeControlLeft.AddNodes(new[] { group });
            var dragged = new System.Collections.Generic.List<DevComponents.AdvTree.Node> { editor.TreeControlLeft.TreeView.Nodes[0] };
            typeof(Britetec.VidosLite.ConfigManager.Controls.DoubleTreeEditor).GetMethod("DoDragDropWork", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(editor, new object[] { Britetec.VidosLite.ConfigManager.Controls.DoubleTreeEditor.TreeEn.Left, Britetec.VidosLite.ConfigManager.Controls.DoubleTreeEditor.TreeEn.Right, dragged, null });
            Assert.Null(editor.TreeControlLeft.GetNode("g1"));
            Assert.NotNull(editor.TreeControlRight.GetNode("g1"));
            Assert.Equal("Cam 1", editor.TreeControlRight.GetNode("c1")?.Name);
            editor.Dispose();
        }

        /// <summary>
        /// The device type list editor, asked to close while none is open, opens, closes and opens again as a new window.
        /// </summary>
        [Fact]
        public void TheDeviceTypeListEditorOpensAgainAfterACloseWhileNoneWasOpen()
        {
            Exception failure = null;
            var thread = new Thread(() =>
            {
                try
                {
                    Britetec.VidosLite.ConfigManager.Dialogs.DeviceTypeListEditor.CloseDeviceTypeListEditor();
                    var first = Britetec.VidosLite.ConfigManager.Dialogs.DeviceTypeListEditor.Instance;
                    first.Show();
                    first.Close();
                    var second = Britetec.VidosLite.ConfigManager.Dialogs.DeviceTypeListEditor.Instance;
                    Assert.NotSame(first, second);
                    Assert.False(second.IsDisposed);
                    Britetec.VidosLite.ConfigManager.Dialogs.DeviceTypeListEditor.CloseDeviceTypeListEditor();
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(30000));
            Assert.Null(failure);
        }

        [Fact]
        public void TheHealthMonitorLocksAndUnlocksItsWindowUnderMono()
        {
            var monitor = new Britetec.VidosLite.ConfigManager.Dialogs.DevSysMonitorDialog();
            try
            {
                monitor.LockWindowUpdate();
                monitor.UnLockWindowUpdate();
            }
            finally
            {
                Britetec.VidosLite.ConfigManager.Dialogs.DevSysMonitorDialog.CloseDevSysMonitorDialog();
            }
        }
    }
}
