using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;
#if DYNLAYOUT_IN_BUILD
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.GridView;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using StandIn = DeviceStandIn.Device;
#endif

namespace ConfigManager.Tests
{
    /// <summary>
    /// The Table View (grid of a page's settings, one row per device, exported to CSV) against the
    /// device stand-in, and the import of devices from a CSV file into the file database.
    /// </summary>
    public class GridAndCsvTests
    {
#if DYNLAYOUT_IN_BUILD
        private static readonly Sanford.Threading.DelegateQueue Sync = new Sanford.Threading.DelegateQueue();

        static GridAndCsvTests()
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
        /// The device tree the grid view is laid over (in the program: the devices view of the main window).
        /// </summary>
        private class DeviceTreeView : ResourceView, IFormsResourceView
        {
            public override CM_Resource Resource => CM_Resource.Devices;
            public IFormsConfigView FormsConfigView => null;
            public UserControl FormsControl { get; } = new UserControl();
            public DBTreeListView Tree { get; } = new DBTreeListView(false);
            public FilterControl FilterControl => null;
            public bool FilterOverTree { set { } }
            public void ShowDeviceAllocationEditor() { }
            public void Filter() { }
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
            Assert.True(thread.Join(60000), "The UI thread did not finish");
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

        [Fact]
        public void TheClosedGridGivesTheDeviceViewItsControlBack()
        {
            RunOnUiThread(() =>
            {
                var view = new DeviceTreeView();
                var resourcePanel = new Panel();
                resourcePanel.Controls.Add(view.FormsControl);
                GridView grid = GridView.Create(view);
                Assert.Same(grid, view.FormsControl.Parent);
                bool released = false;
                grid.Release(() => released = true);
                grid.Dispose();
                Assert.True(released);
                Assert.Same(resourcePanel, view.FormsControl.Parent);
                Assert.False(view.FormsControl.IsDisposed);
            });
        }

        [Fact]
        public async Task TheGridOfThePageIsExportedWithTheUnitNameOfTheDevice()
        {
            string file = Path.Combine(Path.GetTempPath(), "grid_" + Guid.NewGuid().ToString("N") + ".csv");
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
                // Connected before any window exists: a control made on this thread would take its continuations.
                Task connect = device.Connect();
                Assert.Same(connect, await Task.WhenAny(connect, Task.Delay(20000)));
                await connect;
                try
                {
                    RunOnUiThread(() =>
                    {
                        var view = new DeviceTreeView();
                        GridView grid = GridView.Create(view);
                        view.Tree.AddNode(null, new DBTreeListViewNode(device));
                        // The tree has its window, as in the main window, so the rows' loads call back on this thread.
                        IntPtr handle = view.Tree.Handle;
                        bool loaded = false;
                        var tree = (GridViewTree)typeof(GridView).GetField("m_treeView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(grid);
                        tree.lineLoaded += l => loaded = true;
                        var targets = new IoTarget(device);
                        ConfigXml config = grid.GetConfigXmlSuperSet(targets);
                        grid.SetExternalConfig(targets, config, config.ConfigXmlPages.Single(p => p.Name == "General"), null, null);
                        Pump(20000, () => loaded);
                        Assert.True(loaded, "The row of the device was not loaded");
                        grid.ExportData(file, Encoding.UTF8, ";", ".");
                    });
                    string[] lines = File.ReadAllLines(file);
                    Assert.Equal(2, lines.Length);
                    string[] header = lines[0].Split(';');
                    string[] row = lines[1].Split(';');
                    Assert.Equal("127.0.0.1:" + standIn.RcpPort, row[0]);
                    Assert.Equal("FakeCam", row[Array.IndexOf(header, "Device name")]);
                }
                finally
                {
                    File.Delete(file);
                    device.Dispose();
                }
            }
        }

        [Fact]
        public async Task AGridCellEditedWithF2IsSavedToTheDeviceAndReadBack()
        {
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
                Task connect = device.Connect();
                Assert.Same(connect, await Task.WhenAny(connect, Task.Delay(20000)));
                await connect;
                try
                {
                    RunOnUiThread(() =>
                    {
                        var view = new DeviceTreeView();
                        GridView grid = GridView.Create(view);
                        var node = new DBTreeListViewNode(device);
                        view.Tree.AddNode(null, node);
                        // The tree has its window, as in the main window, so the rows' loads call back on this thread.
                        IntPtr handle = view.Tree.Handle;
                        var rows = new List<Line>();
                        var tree = (GridViewTree)typeof(GridView).GetField("m_treeView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(grid);
                        tree.lineLoaded += l => rows.Add(l);
                        var targets = new IoTarget(device);
                        ConfigXml config = grid.GetConfigXmlSuperSet(targets);
                        grid.SetExternalConfig(targets, config, config.ConfigXmlPages.Single(p => p.Name == "General"), null, null);
                        Pump(20000, () => rows.Count == 1);
                        // Only the grid's row reports its load, not the row of the page tab's Create that SetExternalConfig's Create replaced.
                        Assert.Equal(new[] { tree.Lines.Single() }, rows);
                        int column = view.Tree.Columns.Cast<DevComponents.AdvTree.ColumnHeader>().ToList().FindIndex(c => c.Text == "Device name");
                        Assert.Equal("FakeCam", node.Cells[column].Text);

                        // F2 on the selected cell opens the tree's editor; Enter ends it, and the toolbar's save writes the row.
                        view.Tree.SelectedNode = node;
                        node.SetSelectedCell(node.Cells[column], DevComponents.AdvTree.eTreeAction.Code);
                        MethodInfo keyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);
                        keyDown.Invoke(view.Tree, new object[] { new KeyEventArgs(Keys.F2) });
                        TextBox editor = view.Tree.Controls.OfType<TextBox>().Single();
                        editor.Text = "Gate";
                        keyDown.Invoke(editor, new object[] { new KeyEventArgs(Keys.Enter) });
                        grid.Save();
                        Pump(20000, () => rows.Count == 2);
                        tree.Reload();
                        Pump(20000, () => rows.Count == 3);
                        Assert.Equal("Gate", node.Cells[column].Text);
                        grid.Release(() => { });
                    });
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        [Fact]
        public async Task TheOpenedTableViewTakesItsPageFromTheTreesDevices()
        {
            // The toolbar's Table View opens the grid and asks for its header (UpdateHeader), as the main window does.
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
                Task connect = device.Connect();
                Assert.Same(connect, await Task.WhenAny(connect, Task.Delay(20000)));
                await connect;
                try
                {
                    RunOnUiThread(() =>
                    {
                        var view = new DeviceTreeView();
                        GridView grid = GridView.Create(view);
                        view.Tree.AddNode(null, new DBTreeListViewNode(device));
                        bool loaded = false;
                        var tree = (GridViewTree)typeof(GridView).GetField("m_treeView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(grid);
                        tree.lineLoaded += l => loaded = true;
                        typeof(GridView).GetMethod("UpdateHeader", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, null);
                        Pump(20000, () => loaded);
                        Assert.True(loaded, "The table view got no page for the device");
                        Assert.NotNull(tree.CurrentPage);
                        grid.Release(() => { });
                    });
                }
                finally
                {
                    device.Dispose();
                }
            }
        }

        [Fact]
        public void AnotherSeparatorReloadsTheCsvFileAfterAFailedLoad()
        {
            // Auto-detection takes '.' for this header, so the rows do not fit; the user then picks ';'.
            string csv = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            File.WriteAllText(csv, "Nr.;ConnectionString\r\n1;127.0.0.5\r\n");
            try
            {
                RunOnUiThread(() =>
                {
                    var parse = new ParseCsvFileDialog(csv);
                    bool shown = false;
                    parse.Shown += (s, e) => shown = true;
                    parse.Show();
                    Pump(5000, () => shown);
                    ((ComboBox)typeof(ParseCsvFileDialog).GetField("m_comboBoxSeparator", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(parse)).SelectedIndex = 3;
                    Assert.Single(parse.CsvItems);
                    parse.Close();
                });
            }
            finally
            {
                File.Delete(csv);
            }
        }

        [Fact]
        public void DevicesOfTheCsvFileAreWrittenToTheDatabase()
        {
            string dir = Path.Combine(Path.GetTempPath(), "csv_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string csv = Path.Combine(dir, "devices.csv");
            File.WriteAllText(csv, "Level;Level;DeviceName;ConnectionString;User;Password; Attribute(Zone)\r\nB;;Gate;127.0.0.5;service;pw5;North\r\nA;B;Yard;http://127.0.0.6;;;\r\n");
            typeof(Britetec.VidosLite.ConfigManager.CommandLineOptions).Assembly.GetType("Britetec.VidosLite.ConfigManager.MainStartup").GetField("Options").SetValue(null, new Britetec.VidosLite.ConfigManager.CommandLineOptions());
            var sc = new Britetec.VidosLite.ConfigManager.SystemConfig.SystemConfig(Path.Combine(dir, "vdb.xml"));
            SystemConfigCollection.ReplaceRootServerAndConnect(sc, true);
            try
            {
                RunOnUiThread(() =>
                {
                    // The parse dialog reads the file when shown; its header and rows go to the import dialog as its OK does.
                    var parse = new ParseCsvFileDialog(csv);
                    parse.Show();
                    Pump(5000, () => parse.CsvItems.Count == 2);
                    var import = new ImportCsvToDatabaseDialog();
                    Action<string, object> set = (name, value) => typeof(ImportCsvToDatabaseDialog).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(import, value);
                    set("m_csvHeader", parse.CsvHeader);
                    set("m_csvItems", parse.CsvItems);
                    set("m_deviceProtocol", parse.DeviceProtocol);
                    parse.Close();
                    import.Show();
                    typeof(ImportCsvToDatabaseDialog).GetMethod("m_buttonOK_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(import, new object[] { null, EventArgs.Empty });
                    // Once every device is written the dialog closes itself.
                    Pump(20000, () => import.IsDisposed || !import.Visible);
                    Assert.False(import.Visible);
                });
                Assert.Equal(2, sc.SCDeviceCollection.Count);
                SCDevice gate = sc.GetDeviceByUrlID("127.0.0.5");
                Assert.Equal("Gate", gate.Name);
                Assert.Equal("service", gate.URL.Username);
                Assert.Contains(new KeyValuePair<string, string>("Zone", "North"), gate.Tags);
                Assert.Equal("Yard", sc.GetDeviceByUrlID("127.0.0.6").Name);
                // The folder path A|B puts B under A, although a top-level folder B exists too.
                Assert.Contains(sc.SCDeviceGroupCollection.GetGroupsAsCNodes().Single(g => g.Name == "A").ChildNodes, g => g.Name == "B");
            }
            finally
            {
                SystemConfigCollection.ReplaceRootServerAndConnect(null, false);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void TheImportDialogFindsTheDelimiterOfAFileWithQuotedFields()
        {
            string csv = Path.Combine(Path.GetTempPath(), "quoted_" + Guid.NewGuid().ToString("N") + ".csv");
            File.WriteAllText(csv, "\"1,5\";\"2,5\"\r\n\"3,5\";\"4,5\"\r\n");
            try
            {
                RunOnUiThread(() =>
                {
                    Type type = typeof(Britetec.VidosLite.ConfigManager.Controls.DynLayout.GridView.ExportSettingsDialog);
                    using (var dialog = new Britetec.VidosLite.ConfigManager.Controls.DynLayout.GridView.ExportSettingsDialog("devices", Path.GetTempPath(), true))
                    {
                        Func<string, object> field = name => type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
                        ((Control)field("m_path")).Text = csv;
                        // As a picked file does (M_path_openClicked): the detected delimiter is selected.
                        ((ComboBox)field("m_delimiter")).SelectedIndex = (int)type.GetMethod("GetDelimiterIndex", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog, null);
                        Assert.Equal(";", dialog.ColumnDelimiter);
                    }
                });
            }
            finally
            {
                File.Delete(csv);
            }
        }
#endif
    }
}
