using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using Britetec.SystemData;
using Britetec.VidosLite;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;
using Xunit;

namespace ConfigManager.Tests
{
    /// <summary>
    /// The file database of "My Devices" (vdb.xml) through SystemConfigCollection, written the
    /// way DeviceCreator and SCEditor write it: device and group XML at their xpaths.
    /// </summary>
    public class SystemConfigTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "vdb_" + Guid.NewGuid().ToString("N"));
        private string Path0 => Path.Combine(m_dir, "vdb.xml");

        public SystemConfigTests()
        {
            Directory.CreateDirectory(m_dir);
            // The file client asks the start's command-line options (external devices mode); here they are the defaults, as after a plain start.
            typeof(Britetec.VidosLite.ConfigManager.CommandLineOptions).Assembly.GetType("Britetec.VidosLite.ConfigManager.MainStartup").GetField("Options").SetValue(null, new Britetec.VidosLite.ConfigManager.CommandLineOptions());
        }

        public void Dispose()
        {
            SystemConfigCollection.ReplaceRootServerAndConnect(null, false);
            SystemDataFileClient.Password = new SecureString();
            SystemDataFileClient.OnPasswordRequest = null;
            Directory.Delete(m_dir, true);
        }

        private static string DeviceXml(string id, int n, string name) =>
            $"<device id='{id}'><url>rcpp://service:pw{n}@127.0.0.{n}</url><name>{name}</name><group></group></device>";

        private static string PasswordOf(SCDevice device)
        {
            string password = null;
            SecureStringTools.UseUnsafe(device.URL.SecurePassword, p => password = string.Copy(p));
            return password;
        }

        private ISystemConfig Open()
        {
            var systemConfig = new SystemConfig(Path0);
            SystemConfigCollection.ReplaceRootServerAndConnect(systemConfig, true);
            return systemConfig;
        }

        [Fact]
        public void DevicesAndGroupsAreEditedSavedAndReloaded()
        {
            var opened = new List<string>();
            var aggregated = 0;
            SystemConfig.ConnectionStateChangedEvent onState = (id, e) => { if (e.Status == Config.DbStatus.Opened) opened.Add(id); };
            SystemConfigCollection.DBChangedAggregatedEvent onChanged = c => aggregated++;
            SystemConfigCollection.connectionStateChanged += onState;
            SystemConfigCollection.dbChangedAggregated += onChanged;
            try
            {
                ISystemConfig sc = Open();
                Assert.True(sc.IsDBOpen && sc.IsRootConfig && File.Exists(Path0));
                Assert.Equal(new[] { Path0 }, opened);
                Assert.Same(sc, SystemConfigCollection.Get(Path0));

                sc.SetValue("/system/devices/device[@id='dev1']", DeviceXml("dev1", 1, "Cam 1"));
                sc.SetValue("/system/devices/device[@id='dev2']", DeviceXml("dev2", 2, "Cam 2"));
                Assert.Equal(2, sc.SCDeviceCollection.Count);
                Assert.Equal("Cam 2", sc.GetDeviceByUrlID("127.0.0.2").Name);
                Assert.True(aggregated > 0);

                XmlElementGroups(sc, "g1", "Group 1");
                Assert.Equal("Group 1", sc.SCDeviceGroupCollection.GetGroup("g1").Name);

                sc.SetEscapedValue("/system/devices/device[@id='dev1']/name", "Cam <1> & Co");
                sc.SetValue("/system/devices/device[@id='dev1']/group", "g1");
                sc.RemoveValue("/system/devices/device[@id='dev2']");
                Assert.Equal("Cam <1> & Co", sc.SCDeviceCollection["dev1"].Name);
                Assert.Equal("g1", sc.SCDeviceCollection["dev1"].Group);
                Assert.Null(sc.SCDeviceCollection["dev2"]);
                // Every change rebuilds the devices; the password-bearing URL must survive that.
                Assert.Equal("pw1", PasswordOf(sc.GetDeviceByUrlID("127.0.0.1")));

                sc.Flush(true);
                ISystemConfig reloaded = Open();
                Assert.False(sc.IsDBOpen);
                SCDevice dev1 = reloaded.SCDeviceCollection["dev1"];
                Assert.Equal(1, reloaded.SCDeviceCollection.Count);
                Assert.Equal("Cam <1> & Co", dev1.Name);
                Assert.Equal("g1", dev1.Group);
                Assert.Equal("pw1", PasswordOf(dev1));
                Assert.Equal("Group 1", reloaded.SCDeviceGroupCollection.GetGroup("g1").Name);
            }
            finally
            {
                SystemConfigCollection.connectionStateChanged -= onState;
                SystemConfigCollection.dbChangedAggregated -= onChanged;
            }
        }

        [Fact]
        public void ASaveOfTheDeviceAllocatorKeepsADeviceThatHasItsRowInTheTree()
        {
            if (Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceTypes.DeviceTypeInfo.Count == 0)
            {
                Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceTypes.Init();
            }
            ISystemConfig sc = Open();
            sc.SetValue("/system/devices/device[@id='dev1']", "<device id='dev1'><url>rcpp://service:pw1@127.0.0.1</url><name>Cam 1</name><group>Hall</group></device>");
            SCDevice scDev = sc.SCDeviceCollection["dev1"];

            // The allocator's tree as after a move: the device's row under its group, grouped by the database's runtime ID.
            var tree = new SCTreeView(new Britetec.VidosLite.ConfigManager.Controls.ResourceView(), SCTreeView.ViewStyleEn.DevicesEditor);
            var group = tree.AddNode(null, new SCTreeNode("Hall", (uint)SCTreeNodeType.Group), false);
            var device = new Britetec.VidosLite.ConfigManager.Resources.Devices.RcppDevice(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.Camera_RcpPlus_Installer, "Cam 1", (Britetec.VidosLite.ConfigManager.RcppTools.Url)scDev.URL);
            tree.AddNode(group, new SCTreeNode(scDev, device, sc.RuntimeID, 0, false, true, new string[0], SCTreeView.ViewStyleEn.DevicesEditor), false);

            // SCEditor.Save's pass that removes the database devices with no row in the tree.
            var editor = (SCEditor)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(SCEditor));
            typeof(SCEditor).GetField("m_treeViewSys", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(editor, tree);
            typeof(SCEditor).GetField("m_changedConfigs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(editor, new List<string> { sc.ID });
            typeof(SCEditor).GetField("m_checkClearDevicePassword", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(editor, new List<string>());
            typeof(SCEditor).GetMethod("RemoveUnusedDevices", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(editor, new object[] { sc, null, new List<string>() });

            Assert.Equal("Hall", sc.SCDeviceCollection["dev1"]?.Group);
            Assert.Equal("127.0.0.1", sc.SCDeviceCollection["dev1"].URL.ID);
        }

        // Cam 1 (dev1) and Cam 2 (dev2) in a new database, and a device tree of the given style with Cam 1 in the
        // folder Hall and Cam 2 at the root.
        private (ISystemConfig, SCTreeView) CamerasInHallAndAtTheRoot(SCTreeView.ViewStyleEn style)
        {
            if (Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceTypes.DeviceTypeInfo.Count == 0)
            {
                Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceTypes.Init();
            }
            ISystemConfig sc = Open();
            sc.SetValue("/system/devices/device[@id='dev1']", DeviceXml("dev1", 1, "Cam 1"));
            sc.SetValue("/system/devices/device[@id='dev2']", DeviceXml("dev2", 2, "Cam 2"));

            var tree = new SCTreeView(new Britetec.VidosLite.ConfigManager.Controls.ResourceView(), style);
            var group = tree.AddNode(null, new SCTreeNode("Hall", (uint)SCTreeNodeType.Group), false);
            foreach (var (parent, id) in new[] { (group, "dev1"), ((SCTreeNode)null, "dev2") })
            {
                SCDevice scDev = sc.SCDeviceCollection[id];
                var device = new Britetec.VidosLite.ConfigManager.Resources.Devices.RcppDevice(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.Camera_RcpPlus_Installer, scDev.Name, (Britetec.VidosLite.ConfigManager.RcppTools.Url)scDev.URL);
                tree.AddNode(parent, new SCTreeNode(scDev, device, sc.RuntimeID, 0, false, true, new string[0], style), false);
            }
            return (sc, tree);
        }

        [Fact]
        public void ASaveOfTheDeviceAllocatorKeepsTheDevicesAfterAGroupUpdate()
        {
            // The allocator's tree after Cam 1 was moved into a group: Cam 2 follows it, at the root.
            var (sc, tree) = CamerasInHallAndAtTheRoot(SCTreeView.ViewStyleEn.DevicesEditor);

            // SCEditor.Save's pass that writes the group of each device and creates the devices the database lacks.
            var editor = (SCEditor)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(SCEditor));
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            typeof(SCEditor).GetField("m_treeViewSys", flags).SetValue(editor, tree);
            typeof(SCEditor).GetField("m_changedConfigs", flags).SetValue(editor, new List<string> { sc.ID });
            typeof(SCEditor).GetField("m_checkClearDevicePassword", flags).SetValue(editor, new List<string>());
            typeof(SCEditor).GetField("m_dictNodeToCNode", flags).SetValue(editor, new Dictionary<SCTreeNode, CNode>());
            typeof(SCEditor).GetField("m_deviceCreator", flags).SetValue(editor, new System.Collections.Concurrent.ConcurrentDictionary<int, DeviceCreator>());
            typeof(SCEditor).GetMethod("AddChangeDevices", flags).Invoke(editor, new object[] { sc, tree.Nodes, new List<string>(), 0 });

            Assert.Equal("Hall", sc.SCDeviceCollection["dev1"].Group);
            // Cam 2 is in the database: it is kept, not queued for creation a second time.
            Assert.Equal(0, (int)typeof(SCEditor).GetField("m_remainingDevice", flags).GetValue(editor));
            Assert.Equal(2, sc.SCDeviceCollection.Count);
        }

        [Fact]
        public void TheDevicesOfMyDevicesAreListedWithThoseInAFolder()
        {
            // Cam 1 in the folder Hall, Cam 2 at the root, as the snapshot list reads them.
            var (_, tree) = CamerasInHallAndAtTheRoot(SCTreeView.ViewStyleEn.Devices);

            Assert.Equal(new[] { "Cam 1", "Cam 2" }, tree.GetDevices().Select(d => d.Name).OrderBy(n => n).ToArray());
        }

        [Fact]
        public void AScanDeviceDroppedOnAGroupOfTheDeviceAllocatorIsAddedAfterAGroupWasDeleted()
        {
            Open();
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            WithDeviceAllocator(editor =>
            {
                // New Group "Target" and "Temp", then Delete, Yes on "Temp": the tree removes its row.
                var tree = (SCTreeView)typeof(SCEditor).GetField("m_treeViewSys", flags).GetValue(editor);
                var target = (SCTreeNode)tree.AddNode(null, new SCTreeNode("Target", (uint)SCTreeNodeType.Group), true);
                tree.RemoveNode(tree.AddNode(null, new SCTreeNode("Temp", (uint)SCTreeNodeType.Group), true));

                // A device of the scan's tree, selected and dropped on "Target".
                var scan = (Britetec.VidosLite.ConfigManager.Resources.Devices.NSTreeListView)typeof(SCEditor).GetField("m_treeViewNS", flags).GetValue(editor);
                var device = new Britetec.VidosLite.ConfigManager.Resources.Devices.RcppDevice(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.Camera_RcpPlus_Installer, "Gate", new Britetec.VidosLite.ConfigManager.RcppTools.Url("127.0.0.1:1"));
                scan.AddNode(null, new Britetec.VidosLite.ConfigManager.DBControls.DBTreeListViewNode(device), true).Selected = true;
                typeof(SCEditor).GetMethod("DoDragDropWork", flags).Invoke(editor, new object[] { SCEditor.TreeEn.NetworkScan, SCEditor.TreeEn.System, target, null });

                Assert.Same(device, Assert.Single(target.Nodes.Cast<SCTreeNode>()).Device);
            });
        }

        /// <summary>Tools > Device Allocator... shown, with its scan stopped, for the body; closed after it.</summary>
        private static void WithDeviceAllocator(Action<SCEditor> body)
        {
            if (Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceTypes.DeviceTypeInfo.Count == 0)
            {
                Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceTypes.Init();
            }
            if (Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.SynchronizingObject == null)
            {
                Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.Init(new Sanford.Threading.DelegateQueue());
            }
            // The My Devices view only names its resource to the allocator's tree; building it takes the main window.
            var systemView = (Britetec.VidosLite.ConfigManager.Resources.Devices.FormsSystemDeviceResourceView)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(Britetec.VidosLite.ConfigManager.Resources.Devices.FormsSystemDeviceResourceView));
            var scanView = new Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceResourceView();
            // The editor starts a scan, whose end fills its scan tree anew; the tree here is filled by the test.
            Britetec.VidosLite.ConfigManager.Resources.Devices.NetworkScanRcpPlusDevices.Suspend();
            var editor = new SCEditor(systemView, scanView);
            try
            {
                editor.Show();
                body(editor);
            }
            finally
            {
                // Closing takes the editor off the scan's event.
                editor.Close();
                editor.Dispose();
                scanView.Shutdown();
                Britetec.VidosLite.ConfigManager.Resources.Devices.NetworkScanRcpPlusDevices.Resume();
            }
        }

        [Fact]
        public void ADeviceDeletedInTheDeviceAllocatorAndDroppedBackOnAGroupKeepsItsOneEntry()
        {
            ISystemConfig sc = Open();
            sc.SetValue("/system/devices/device[@id='dev1']", DeviceXml("dev1", 1, "Cam 1"));
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            WithDeviceAllocator(editor =>
            {
                var tree = (SCTreeView)typeof(SCEditor).GetField("m_treeViewSys", flags).GetValue(editor);
                // Cam 1's row at the root as loaded; Delete > Yes on it, a new group "Garage", and the same device dropped from the scan's tree on it.
                SCDevice scDev = sc.SCDeviceCollection["dev1"];
                var device = new Britetec.VidosLite.ConfigManager.Resources.Devices.RcppDevice(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.Camera_RcpPlus_Installer, "Cam 1", (Britetec.VidosLite.ConfigManager.RcppTools.Url)scDev.URL);
                tree.RemoveNode(tree.AddNode(null, new SCTreeNode(scDev, device, sc.RuntimeID, 0, false, true, new string[0], SCTreeView.ViewStyleEn.DevicesEditor), false));
                Assert.Null(tree.GetNode(device));
                var garage = (SCTreeNode)tree.AddNode(null, new SCTreeNode("Garage", (uint)SCTreeNodeType.Group), true);
                var scan = (Britetec.VidosLite.ConfigManager.Resources.Devices.NSTreeListView)typeof(SCEditor).GetField("m_treeViewNS", flags).GetValue(editor);
                scan.AddNode(null, new Britetec.VidosLite.ConfigManager.DBControls.DBTreeListViewNode(device), true).Selected = true;
                typeof(SCEditor).GetMethod("DoDragDropWork", flags).Invoke(editor, new object[] { SCEditor.TreeEn.NetworkScan, SCEditor.TreeEn.System, garage, null });

                // OK: the old entry is moved to the group, none is created.
                typeof(SCEditor).GetMethod("SavePriv", flags).Invoke(editor, null);
                Assert.Equal(0, (int)typeof(SCEditor).GetField("m_remainingDevice", flags).GetValue(editor));
                var groupIds = (Dictionary<SCTreeNode, CNode>)typeof(SCEditor).GetField("m_dictNodeToCNode", flags).GetValue(editor);
                Assert.Equal(groupIds[garage].ID, Assert.Single(sc.SCDeviceCollection.Devices).Group);
            });
        }

        [Fact]
        public void ASaveOfTheDeviceAllocatorCreatesNoDeviceForTheSecondRowOfAUrl()
        {
            ISystemConfig sc = Open();
            sc.SetValue("/system/devices/device[@id='dev1']", DeviceXml("dev1", 1, "Cam 1"));
            sc.SetValue("/system/devices/device[@id='dev2']", DeviceXml("dev2", 1, "Cam 1"));
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            WithDeviceAllocator(editor =>
            {
                // Cam 1's two rows as loaded, and only a new group "Porch"; OK.
                var tree = (SCTreeView)typeof(SCEditor).GetField("m_treeViewSys", flags).GetValue(editor);
                foreach (SCDevice scDev in sc.SCDeviceCollection.Devices.ToList())
                {
                    var device = new Britetec.VidosLite.ConfigManager.Resources.Devices.RcppDevice(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.Camera_RcpPlus_Installer, "Cam 1", (Britetec.VidosLite.ConfigManager.RcppTools.Url)scDev.URL);
                    tree.AddNode(null, new SCTreeNode(scDev, device, sc.RuntimeID, 0, false, true, new string[0], SCTreeView.ViewStyleEn.DevicesEditor), false);
                }
                tree.SendChangedForDb((SCTreeNode)tree.AddNode(null, new SCTreeNode("Porch", (uint)SCTreeNodeType.Group), true));
                typeof(SCEditor).GetMethod("SavePriv", flags).Invoke(editor, null);

                Assert.Equal(0, (int)typeof(SCEditor).GetField("m_remainingDevice", flags).GetValue(editor));
                Assert.Equal(2, sc.SCDeviceCollection.Count);
            });
        }

        /// <summary>
        /// A group given a new name keeps it in the file it is saved to.
        /// </summary>
        [Fact]
        public void AGroupGivenANewNameIsSavedWithIt()
        {
            ISystemConfig sc = Open();
            XmlElementGroups(sc, "g1", "Group 1");
            sc.SCDeviceGroupCollection.GetGroup("g1").Name = "Lobby";
            sc.Flush(true);
            Assert.Equal("Lobby", Open().SCDeviceGroupCollection.GetGroup("g1").Name);
        }

        /// <summary>
        /// A node read from XML whose attribute holds an ampersand, a less-than sign or a quote is written out as XML that reads back with that value.
        /// </summary>
        [Fact]
        public void ANodeWritesAnAttributeWithMarkupCharactersAsXmlThatReadsBack()
        {
            var doc = new System.Xml.XmlDocument();
            doc.LoadXml("<node name='A &amp; &lt;B&gt; &quot;C&quot;'/>");
            doc.LoadXml(new SCXmlNode(doc.DocumentElement).GetXMLString());
            Assert.Equal("A & <B> \"C\"", doc.DocumentElement.GetAttribute("name"));
        }

        private static void XmlElementGroups(ISystemConfig sc, string id, string name)
        {
            var root = SCFactory.Instance.Doc.CreateElement("deviceGroups");
            var group = new CNode();
            group.ID = id;
            group.Name = name;
            SCDeviceGroupTools.CreateDeviceGroupsInnerXml(root, group);
            sc.SetValue("/system/deviceGroups", root.InnerXml);
        }

        /// <summary>
        /// A file that went corrupt after it was read is read again from its backup, not taken as an empty database.
        /// </summary>
        [Fact]
        public void AFileCorruptSinceItsLastReadIsReadFromItsBackup()
        {
            SystemDataFileClient.writeAes(Path0, "<system><name>File</name></system>", new SecureString());
            SystemDataFileClient.writeAes(Path.ChangeExtension(Path0, ".bak"), "<system><name>Backup</name></system>", new SecureString());
            var file = new SystemDataFileClient(Path0, new System.Threading.ReaderWriterLockSlim(System.Threading.LockRecursionPolicy.SupportsRecursion));
            try
            {
                File.WriteAllText(Path0, "<system>");
                file.Reload();
                Assert.Equal("Backup", file.GetElementAsNode("//name")?.InnerText);
            }
            finally
            {
                file.Disconnect();
            }
        }

        [Fact]
        public void PasswordProtectedFileOpensOnlyWithItsPassword()
        {
            ISystemConfig sc = Open();
            sc.SetValue("/system/devices/device[@id='dev1']", DeviceXml("dev1", 1, "Cam 1"));
            SystemDataFileClient.Password = SecureStringTools.SecureString("secret");
            sc.Flush(true);
            SystemConfigCollection.ReplaceRootServerAndConnect(null, false);
            byte[] header = File.ReadAllBytes(Path0);
            Assert.Equal((byte)'P', header[5]);

            // The master password is not known yet: the password request is asked.
            SystemDataFileClient.Password = new SecureString();
            var tried = new List<bool>();
            SystemDataFileClient.OnPasswordRequest = check =>
            {
                tried.Add(check(SecureStringTools.SecureString("wrong")));
                tried.Add(check(SecureStringTools.SecureString("secret")));
                return tried[1];
            };
            ISystemConfig reopened = Open();
            Assert.Equal(new[] { false, true }, tried);
            Assert.True(reopened.IsDBOpen);
            Assert.Equal("pw1", PasswordOf(reopened.SCDeviceCollection["dev1"]));
            SystemDataFileClient.Password = SecureStringTools.SecureString("secret");
            SystemConfigCollection.ReplaceRootServerAndConnect(null, false);

            // Without the password (and with no backup to fall back on) the database stays closed.
            File.Delete(Path.ChangeExtension(Path0, ".bak"));
            File.Delete(Path.ChangeExtension(Path0, ".bak1"));
            SystemDataFileClient.Password = new SecureString();
            SystemDataFileClient.OnPasswordRequest = check => check(SecureStringTools.SecureString("wrong"));
            Config.DbStatus? status = null;
            SystemConfig.ConnectionStateChangedEvent onState = (id, e) => status = e.Status;
            SystemConfigCollection.connectionStateChanged += onState;
            try
            {
                ISystemConfig locked = Open();
                Assert.False(locked.IsDBOpen);
                Assert.Equal(Config.DbStatus.OpenError, status);
            }
            finally
            {
                SystemConfigCollection.connectionStateChanged -= onState;
            }
        }

        [Fact]
        public void TheDatabaseXmlShowsTheUrlThatTheDeviceClearedFromTheDocument()
        {
            ISystemConfig sc = Open();
            sc.SetValue("/system/devices/device[@id='dev1']", DeviceXml("dev1", 1, "Cam 1"));
            bool ok = false;
            Assert.Contains("&#x0;", ((SystemDataFileClient)sc.GetConfigFileRef()).GetElement("/", ref ok));

            // View Current Database XML… and the console read the database as the file holds it; the document is cleared again.
            Assert.Contains("<url>rcpp://service:pw1@127.0.0.1</url>", sc.GetValue("/", ""));
            Assert.Contains("&#x0;", ((SystemDataFileClient)sc.GetConfigFileRef()).GetElement("/", ref ok));
        }

        [Fact]
        public void ADevicePasswordWithAnAmpersandStaysInTheDeviceXml()
        {
            ISystemConfig sc = Open();
            sc.SetValue("/system/devices/device[@id='dev1']", "<device id='dev1'><url>rcpp://service:p&amp;w@127.0.0.1</url><name>Cam 1</name><group></group></device>");

            Assert.Equal("rcpp://service:p&w@127.0.0.1", sc.SCDeviceCollection["dev1"].CurrentXML.SelectSingleNode("url").InnerText);
        }

        [Fact]
        public void SuspendedChangesAreReportedOnceAsModified()
        {
            ISystemConfig sc = Open();
            var actions = new List<SCDBChangedEventArgs.ActionEn>();
            var aggregated = 0;
            SystemConfig.SCDBChangedEvent onChanged = (id, e) => actions.Add(e.Action);
            SystemConfigCollection.DBChangedAggregatedEvent onAggregated = c => aggregated++;
            SystemConfigCollection.scDBChanged += onChanged;
            SystemConfigCollection.dbChangedAggregated += onAggregated;
            try
            {
                SystemConfigCollection.SuspendDbChangedEvent(true);
                sc.SetValue("/system/devices/device[@id='dev1']", DeviceXml("dev1", 1, "Cam 1"));
                sc.SetValue("/system/devices/device[@id='dev1']/name", "Cam 2");
                Assert.Equal(1, actions.FindAll(a => a == SCDBChangedEventArgs.ActionEn.MODIFIED).Count);
                Assert.Equal(0, aggregated);

                SystemConfigCollection.SuspendDbChangedEvent(false);
                SystemConfigCollection.OnDBCollectiveChanged(new List<string> { sc.ID });
                Assert.Equal(1, aggregated);
            }
            finally
            {
                SystemConfigCollection.SuspendDbChangedEvent(false);
                SystemConfigCollection.scDBChanged -= onChanged;
                SystemConfigCollection.dbChangedAggregated -= onAggregated;
            }
        }

        /// <summary>
        /// My Devices at the start: devices whose firmware an upload changed (SCUtil.SyncFW also writes the old firmware
        /// node, which creating the device moves, a write of the database in the middle of the tree's load) are listed once.
        /// </summary>
        [Fact]
        public void MyDevicesListsEachDeviceOnceWhenItsLoadMovesTheirOldFirmwareNode()
        {
            if (Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceTypes.DeviceTypeInfo.Count == 0)
            {
                Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceTypes.Init();
            }
            if (Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.SynchronizingObject == null)
            {
                Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.Init(new Sanford.Threading.DelegateQueue());
            }
            ISystemConfig sc = Open();
            for (int n = 1; n <= 2; n++)
            {
                sc.SetValue($"/system/devices/device[@id='dev{n}']", $"<device id='dev{n}'><url>rcpp://service:pw@127.0.39.{n}</url><name>Cam {n}</name><type>DINION 4000 HD</type><group></group><fwversion>07800001</fwversion><firmware>07800001</firmware></device>");
            }
            int rows = 0;
            var ui = new System.Threading.Thread(() =>
            {
                using (var form = new System.Windows.Forms.Form())
                {
                    var tree = new SCTreeView(new Britetec.VidosLite.ConfigManager.Controls.ResourceView(), SCTreeView.ViewStyleEn.Devices) { Dock = System.Windows.Forms.DockStyle.Fill };
                    form.Controls.Add(tree);
                    form.Show();
                    // As the main window's first load of My Devices.
                    tree.ReloadTree();
                    for (int i = 0; i < 100; i++)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        System.Threading.Thread.Sleep(10);
                    }
                    rows = tree.Nodes.Count;
                    Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.Remove(tree.RetrieveDevicesFromStructure().ToArray());
                }
            });
            ui.SetApartmentState(System.Threading.ApartmentState.STA);
            ui.Start();
            ui.Join();
            Assert.Equal(2, rows);
        }

        /// <summary>
        /// My Devices after a restart: a device of the database is unreachable until the Network Scan finds it, then its
        /// row takes the online style (the scan sets its ZombieTTL to 0; the row restyles on the device's Status event).
        /// </summary>
        [Fact]
        public void AMyDevicesRowTurnsOnlineWhenTheNetworkScanFindsItsDevice()
        {
            if (Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceTypes.DeviceTypeInfo.Count == 0)
            {
                Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceTypes.Init();
            }
            if (Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.SynchronizingObject == null)
            {
                Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.Init(new Sanford.Threading.DelegateQueue());
            }
            using (var standIn = DeviceStandIn.Device.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                ISystemConfig sc = Open();
                sc.SetValue("/system/devices/device[@id='dev1']", $"<device id='dev1'><url>rcpp://service:pw@127.0.0.1:{standIn.RcpPort}</url><name>Cam 1</name><group></group></device>");
                bool before = true, after = false;
                var ui = new System.Threading.Thread(() =>
                {
                    var previous = Britetec.VidosLite.ConfigManager.GlobalState.Instance.MainViewResource;
                    // The unicast ONVIF scan reads the device view's IP filters through the main view, as in the program.
                    using (var mainView = new Britetec.VidosLite.ConfigManager.Controls.MainViewResource())
                    using (var form = new System.Windows.Forms.Form())
                    {
                        // A scan of an earlier test's continuous scan waits until the row is loaded and painted.
                        Britetec.VidosLite.ConfigManager.Resources.Devices.NetworkScanRcpPlusDevices.Suspend();
                        var tree = new SCTreeView(new Britetec.VidosLite.ConfigManager.Controls.ResourceView(), SCTreeView.ViewStyleEn.Devices) { Dock = System.Windows.Forms.DockStyle.Fill };
                        form.Controls.Add(tree);
                        form.Show();
                        tree.ReloadTree();
                        var online = tree.ElementStyles.Where(e => e.Key.HasFlag(Britetec.VidosLite.ConfigManager.DBControls.DBTreeListView.ElementStyleEn.Online)).Select(e => e.Value).ToList();
                        for (int i = 0; i < 100; i++)
                        {
                            System.Windows.Forms.Application.DoEvents();
                            System.Threading.Thread.Sleep(10);
                        }
                        before = online.Contains(tree.Nodes[0].Style);
                        Britetec.VidosLite.ConfigManager.Resources.Devices.NetworkScanRcpPlusDevices.Resume();
                        Britetec.VidosLite.ConfigManager.Resources.Devices.NetworkScanRcpPlusDevices.Scan();
                        for (int i = 0; i < 3000 && !after; i++)
                        {
                            System.Windows.Forms.Application.DoEvents();
                            System.Threading.Thread.Sleep(10);
                            after = online.Contains(tree.Nodes[0].Style);
                        }
                        Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.Remove(tree.RetrieveDevicesFromStructure().ToArray());
                        Britetec.VidosLite.ConfigManager.GlobalState.Instance.MainViewResource = previous;
                    }
                });
                ui.SetApartmentState(System.Threading.ApartmentState.STA);
                ui.Start();
                ui.Join();
                Assert.False(before);
                Assert.True(after);
            }
        }

        [Fact]
        public void OnlyAnOutsideWriteOfTheFileCountsAsAnExternalChange()
        {
            ISystemConfig sc = Open();
            var external = 0;
            SystemConfig.SCDBChangedEvent onChanged = (id, e) => { if (e.Action == SCDBChangedEventArgs.ActionEn.ChangedByExternal) external++; };
            SystemConfigCollection.scDBChanged += onChanged;
            try
            {
                // Writes of some size, as a tree of many devices gives: the file watcher sees each of them in several events.
                for (int n = 1; n <= 40; n++)
                {
                    sc.SetValue($"/system/devices/device[@id='dev{n}']", DeviceXml("dev" + n, n, new string('x', 400)));
                    if (n % 8 == 0)
                    {
                        sc.Flush(true);
                    }
                }
                System.Threading.Thread.Sleep(2000);
                Assert.Equal(0, external);
                Assert.Equal(40, sc.SCDeviceCollection.Count);

                File.WriteAllBytes(Path0, File.ReadAllBytes(Path0));
                for (int i = 0; i < 50 && external == 0; i++)
                {
                    System.Threading.Thread.Sleep(100);
                }
                Assert.True(external > 0);
            }
            finally
            {
                SystemConfigCollection.scDBChanged -= onChanged;
            }
        }

        [Fact]
        public void WritesOfMyDevicesSurviveTheSecondClientOfTheFile()
        {
            ISystemConfig sc = Open();
            // The main window opens vdb.xml through Config too (Config.OpenConfigFile(System)): a second client that reloads on each write.
            var second = new SystemDataFileClient(Path0, new System.Threading.ReaderWriterLockSlim(System.Threading.LockRecursionPolicy.SupportsRecursion), false, null);
            try
            {
                for (int n = 1; n <= 40; n++)
                {
                    sc.SetValue($"/system/devices/device[@id='dev{n}']", DeviceXml("dev" + n, n, new string('x', 400)));
                    if (n % 8 == 0)
                    {
                        sc.Flush(true);
                    }
                }
                System.Threading.Thread.Sleep(2000);
                Assert.Equal(40, sc.SCDeviceCollection.Count);
                Assert.Equal(40, second.GetElementAsNode("/system/devices").ChildNodes.Count);
            }
            finally
            {
                second.Disconnect();
            }
        }

        /// <summary>
        /// The user accounts of the user management are written into the database and read back; a password with
        /// markup characters comes back as it was typed.
        /// </summary>
        [Fact]
        public async System.Threading.Tasks.Task AUserPasswordWithMarkupCharactersIsReadBackAsTyped()
        {
            ISystemConfig sc = Open();
            var assistent = new UserManagementAssistent();
            Assert.True(assistent.ReadDatabase(sc));
            assistent.GetGroup(sc, "operator");
            assistent.UserManagementData[sc].Users["operator"].Password = "a<b&c";
            // The file database sends no write reply, so the wait for it is cut short; the write itself is done.
            await assistent.WriteDatabase(sc, new System.Threading.CancellationTokenSource(500).Token);

            var reader = new UserManagementAssistent();
            Assert.True(reader.ReadDatabase(sc));
            Assert.Equal("a<b&c", reader.UserManagementData[sc].Users["operator"].Password);
        }
    }
}
