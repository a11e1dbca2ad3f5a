/*
 * Drives the main window's menu actions against a throwaway conf folder and checks what each one
 * leaves behind: a stored setting, a written file, console text or the state of a control. The
 * constructor and Dispose bracket every test: the conf path is redirected and Config is
 * initialised before it, then shut down and reset after it. Handlers that are private or
 * protected, or that would need a shown form, are reached through reflection. Several tests change
 * process-wide static state (CmLog.Active, MainStartup.Options, the root system config, PATH,
 * Console.Out, the synchronization context) and put it back in finally blocks so that later tests
 * start from defaults.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Britetec.VidosLite;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using Xunit;

namespace ConfigManager.Tests
{
    /// <summary>
    /// What the items of the main window's menus reach: the logging dialog, the expert edit and
    /// tool items, the translation file tools, the help addresses and the update check. The conf
    /// folder is a temporary one.
    /// </summary>
    public class MenusTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder; the "N"
        /// format gives the GUID as bare hex digits, which suits a folder name.
        /// </summary>
        private readonly string m_conf = Path.Combine(Path.GetTempPath(), "cm-menus-" + Guid.NewGuid().ToString("N"));

        public MenusTests()
        {
            Directory.CreateDirectory(m_conf);
            // The redirect must come before Init, so that everything Config reads or creates from
            // then on lies under the temporary folder and not under the user's own.
            Config.RedirectConfPath(m_conf, "");
            // As at the start: no message box for a missing database template.
            Config.AbortIfSdSystemNotFound = false;
            Config.Init();
            // AppConfig is opened here because most tests read or write its values through
            // Config.SetValue and Config.GetBoolValue.
            Config.OpenConfigFile(Config.ConfigFile.AppConfig);
        }

        public void Dispose()
        {
            // Shutdown runs while the path still points at the temporary folder; only then is the
            // path reset and the folder deleted recursively with all the files the test made.
            Config.Shutdown();
            Config.RedirectConfPath("", "");
            Directory.Delete(m_conf, true);
        }

        /// <summary>
        /// Invoking the protected OnClick raises the Click event's handlers synchronously on the
        /// calling thread, as a real click would.
        /// </summary>
        private static void Click(Control button)
        {
            // PerformClick does nothing on a form that is not shown.
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(button, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void Logging_ACategorySwitchedOnInTheDialogIsStoredAndWrittenToTheLogFile()
        {
            // The active category set is static, so it is saved here and put back in finally;
            // otherwise DynLayout logging would stay on for every later test.
            LoggingCategory before = CmLog.Active;
            try
            {
                LogViewer viewer = LogViewer.Instance;
                // Single throws on zero or several check lists, so a change to the dialog's layout
                // fails here rather than further on.
                CheckedListBox list = viewer.Controls.OfType<CheckedListBox>().Single();
                list.SetItemChecked(list.Items.IndexOf(LoggingCategory.DynLayout), true);
                // The OK button is found by its text inside the dialog's only flow panel; clicking
                // it applies the checked categories and stores them in AppConfig.
                Click(viewer.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == "OK"));

                // The default of false means a key that was never written fails the assertion.
                Assert.True(Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/Logging/DynLayout", false));
                // A fresh marker keeps lines from earlier runs in the same log file from
                // satisfying the check.
                string marker = Guid.NewGuid().ToString("N");
                CmLog.Log(LoggingCategory.DynLayout, marker);
                // The path is built with backslashes as the program builds it, then turned into
                // forward slashes so that it resolves on the Unix file system this test project
                // runs on (see chmod and the ":" PATH separator below).
                string file = (Config.GetLogPath(Config.App.ConfigManager) + "\\ConfigManager.log").Replace('\\', '/');
                // FileShare.ReadWrite lets the file be read while the logger may still hold it
                // open for writing.
                using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    Assert.Contains("DynLayout: " + marker, reader.ReadToEnd());
            }
            finally
            {
                CmLog.Active = before;
            }
        }
        [Fact]
        public void Logging_WithTheRcppCategoryTheRcpPlusLogOfADeviceIsWritten()
        {
            // The dialog gives the RCP+ library the RCP+ log folder, in which it logs each device's commands under the name
            // that Watch / Open RCP+ log open; the folder stayed empty.
            if (Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceTypes.DeviceTypeInfo.Count == 0)
                Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceTypes.Init();
            // Device types and the device manager are set up before any device is created, since
            // the RcppDevice below relies on both.
            Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.Init(new Sanford.Threading.DelegateQueue());
            Britetec.VidosLite.ConfigManager.Utility.CMSecurity.EncryptConnection = Britetec.VidosLite.ConfigManager.Utility.CMSecurity.EncryptionEn.Optional;
            LoggingCategory before = CmLog.Active;
            LogViewer viewer = LogViewer.Instance;
            CheckedListBox list = viewer.Controls.OfType<CheckedListBox>().Single();
            Button ok = viewer.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == "OK");
            // The name stays null until the device's log path is known, so the finally block
            // deletes a file only once the test got that far.
            string file = null;
            using (var standIn = DeviceStandIn.Device.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                try
                {
                    // The category is switched on and stored before the device is created, so the
                    // connection already runs with RCP+ logging.
                    list.SetItemChecked(list.Items.IndexOf(LoggingCategory.Rcpp), true);
                    Click(ok);
                    var device = new Britetec.VidosLite.ConfigManager.Resources.Devices.RcppDevice(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.Camera_RcpPlus_Installer, "",
                        new Britetec.VidosLite.ConfigManager.RcppTools.Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
                    // The log is named after the device's URL id, the same name that the log menu
                    // items open.
                    file = (Config.GetLogRcppPath(Config.App.ConfigManager) + "\\" + device.URL.GetIdAsFileName() + ".log").Replace('\\', '/');
                    // Connected off this thread: the dialog gave it a WinForms context that no one pumps here.
                    Assert.True(System.Threading.Tasks.Task.Run(() => device.Connect()).Wait(20000));
                    device.Dispose();
                    string log = File.ReadAllText(file);
                    // One command line sent and one answer line received are enough to show that
                    // the device's traffic reached the file.
                    Assert.Contains(" send 00241430.00000000.", log);
                    Assert.Contains(" recv 00241430.01000000.", log);
                }
                finally
                {
                    // Unchecking and clicking OK again also clears the stored setting, which
                    // restoring CmLog.Active alone would leave switched on.
                    list.SetItemChecked(list.Items.IndexOf(LoggingCategory.Rcpp), false);
                    Click(ok);
                    CmLog.Active = before;
                    // A log left in the user's folder would make the next start warn about it (LogCheck).
                    if (file != null)
                        File.Delete(file);
                }
            }
        }

        [Fact]
        public void RestoreDatabaseXml_PutsTheChosenFileInPlaceOfTheDatabaseAndOpensIt()
        {
            // MainStartup.Options is a static field that only a start fills in; here it is given a
            // default instance through reflection, as a start would.
            typeof(CommandLineOptions).Assembly.GetType("Britetec.VidosLite.ConfigManager.MainStartup").GetField("Options").SetValue(null, new CommandLineOptions());
            string exported = Path.Combine(m_conf, "exported.xml");
            // The database in the test's conf folder: the default path is the user's, made only by a start.
            Config.SetValue(Config.ConfigFile.AppConfig, Config.CustomSystemConfig, Path.Combine(m_conf, "vdb.xml"));
            // A separate database at the export path becomes the root for a moment, gets one
            // device, and Flush(true) writes it to disk so the restore finds a real file.
            var source = new SystemConfig(exported);
            SystemConfigCollection.ReplaceRootServerAndConnect(source, true);
            source.SetValue("/system/devices/device[@id='dev1']", "<device id='dev1'><url>rcpp://127.0.0.1</url><name>Restored cam</name><group></group></device>");
            source.Flush(true);
            try
            {
                // The private static handler is called with the path as though it had been chosen
                // in the file dialog.
                typeof(ConfigManagerMainWindow).GetMethod("RestoreDatabaseXml", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { exported });

                ISystemConfig root = SystemConfigCollection.RootSystemConfig;
                // The root's ID is the configured database path, not the exported file, so the
                // chosen file was put in the database's place before it was opened.
                Assert.Equal(Config.SCPath, root.ID);
                Assert.True(root.IsDBOpen);
                Assert.Equal("Restored cam", root.SCDeviceCollection["dev1"].Name);
            }
            finally
            {
                // Passing null clears the static root so the next test does not inherit an open
                // database.
                SystemConfigCollection.ReplaceRootServerAndConnect(null, false);
            }
        }

        [Fact]
        public void SystemConfigConsole_ReadsAndWritesTheRootDatabase()
        {
            typeof(CommandLineOptions).Assembly.GetType("Britetec.VidosLite.ConfigManager.MainStartup").GetField("Options").SetValue(null, new CommandLineOptions());
            var root = new SystemConfig(Path.Combine(m_conf, "vdb.xml"));
            SystemConfigCollection.ReplaceRootServerAndConnect(root, true);
            root.SetValue("/system/devices/device[@id='dev1']", "<device id='dev1'><url>rcpp://127.0.0.1</url><name>Console cam</name><group></group></device>");
            try
            {
                // As Expert edit › Open System Config Console… opens it.
                using (var console = new Britetec.VidosLite.ConfigManager.Dialogs.SystemConsole { ConfigFile = Config.ConfigFile.System, SystemConfig = SystemConfigCollection.RootSystemConfig })
                {
                    // SendCmd is private; an "xpath:" command with only a path reads the value,
                    // and one with a trailing value writes it.
                    MethodInfo send = typeof(Britetec.VidosLite.ConfigManager.Dialogs.SystemConsole).GetMethod("SendCmd", BindingFlags.Instance | BindingFlags.NonPublic);
                    send.Invoke(console, new object[] { "xpath:/system/devices/device/name" });
                    send.Invoke(console, new object[] { "xpath:/system/devices/device/name Renamed cam" });
                    // The output box is found by name anywhere in the console's control tree;
                    // "received:" precedes the value that the read returned.
                    Assert.Contains("received: Console cam", console.Controls.Find("m_richTextBoxOutput", true).Single().Text);
                    // The write reaches the root's device collection, so the console works on the
                    // live root and not on a copy it made.
                    Assert.Equal("Renamed cam", root.SCDeviceCollection["dev1"].Name);
                }
            }
            finally
            {
                SystemConfigCollection.ReplaceRootServerAndConnect(null, false);
            }
        }

        [Fact]
        public void XmlBuilderEditor_ListsTheFilesOfTheXmlBuilderFolder()
        {
            // The folder is kept in backslash form for the editor, as the program builds it; the
            // file system calls get forward slashes.
            string folder = Config.GetDeviceConfigPath() + "\\xmlbuilder";
            Directory.CreateDirectory(folder.Replace('\\', '/'));
            File.WriteAllText((folder + "\\menus_test.xml").Replace('\\', '/'), "<builder/>");
            try
            {
                using (var editor = new ConfigEditor(folder))
                {
                    ListBox files = editor.Controls.OfType<ListBox>().Single();
                    // Separators are normalised before comparing, so the listed entry passes in
                    // either form; it is relative to the device config folder's parent.
                    Assert.Equal(new[] { "DeviceConfig/xmlbuilder/menus_test.xml" }, files.Items.Cast<string>().Select(f => f.Replace('\\', '/')));
                }
            }
            finally
            {
                // The folder and its test file are removed so that later runs list only what they
                // write.
                Directory.Delete(folder.Replace('\\', '/'), true);
            }
        }
        /// <summary>
        /// Writes a minimal Qt-style TS file with one "InfoDialog" context and two messages; an
        /// empty translationOfSave leaves the "Save" message untranslated. Returns the full path in
        /// the conf folder.
        /// </summary>
        private string Ts(string name, string translationOfSave)
        {
            string file = Path.Combine(m_conf, name);
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?><TS version=\"2.0\" language=\"de\"><context><name>InfoDialog</name>"
                + "<message><source>Close</source><translation>Schließen</translation></message>"
                + "<message><source>Save</source><translation>" + translationOfSave + "</translation></message></context></TS>");
            return file;
        }

        [Fact]
        public void TranslationFiles_VerifyNamesTheMissingTranslation_DiffNamesTheChangedOne()
        {
            string complete = Ts("ConfigManager_de.ts", "Speichern");
            string missing = Ts("ConfigManager_de_old.ts", "");

            // The complete file yields no "missing" report; the one with the empty translation
            // names its context and its source text.
            Assert.DoesNotContain("missing", TranslationFileTools.VerifyFile(complete));
            Assert.Contains("InfoDialog: missing translation: \"Save\"", TranslationFileTools.VerifyFile(missing));
            // Diff takes the old file first, so the change reads from "" to "Speichern"; Trim
            // drops the trailing line break from the report.
            Assert.Equal("InfoDialog: changed: \"Save\": \"\" -> \"Speichern\"", TranslationFileTools.DiffFiles(missing, complete).Trim());
        }
        [Fact]
        public void OnlineHelp_OpensTheAddressOfAppConfigInTheChosenBrowser()
        {
            // The browser setting "FireFox" starts firefox.exe from PATH; here a script that notes its argument.
            string bin = Path.Combine(m_conf, "bin");
            string opened = Path.Combine(m_conf, "opened.txt");
            Directory.CreateDirectory(bin);
            File.WriteAllText(Path.Combine(bin, "firefox.exe"), "#!/bin/sh\necho \"$1\" > " + opened + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, "firefox.exe")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // The script's folder goes first in PATH, with ":" as separator, so it is found before
            // any real program of that name.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/General/WebBrowser", "2");
                // The address is only handed to the started program as an argument and is never
                // loaded, so nothing needs to listen on it.
                Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OnlineUpdate/HelpUrlVrm", "http://127.0.0.1:1/vrm-help.html");

                // The argument is the name of the OnlineUpdate key set just above.
                typeof(ConfigManagerMainWindow).GetMethod("ShowHelp", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { "HelpUrlVrm" });

                // The process starts asynchronously, so the test polls for up to 10 seconds until
                // the script has written its file.
                DateTime end = DateTime.Now.AddSeconds(10);
                while (DateTime.Now < end && !File.Exists(opened))
                    System.Threading.Thread.Sleep(50);
                // Trim removes the line break that echo appends.
                Assert.Equal("http://127.0.0.1:1/vrm-help.html", File.ReadAllText(opened).Trim());
            }
            finally
            {
                // PATH is put back so that later tests start real programs again.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
        [Fact]
        public void BuildConfigLibs_HeadlessRunPrintsTheCompilerErrors()
        {
            // Relative paths: the command line reads an argument that starts with "/" as an option.
            string output = "cm-menus-libs-" + Guid.NewGuid().ToString("N");
            TextWriter console = Console.Out;
            var printed = new StringWriter();
            // Console output is captured because the headless run reports its errors there rather
            // than in a dialog.
            Console.SetOut(printed);
            try
            {
                // The referenced assembly does not exist, so the library build fails and the run
                // must print the error along with that name.
                typeof(ConfigManagerMainWindow).Assembly.GetType("Britetec.VidosLite.ConfigManager.MainStartup").GetMethod("Main")
                    .Invoke(null, new object[] { new[] { "--buildConfigLibs", "--configLibsOutputPath", output, "--referencedAssemblyPath", "missing-program.dll" } });
            }
            finally
            {
                Console.SetOut(console);
                // Options is reset to a default instance so later tests do not inherit the options
                // of this run; the relative output folder is removed if the run made it.
                typeof(CommandLineOptions).Assembly.GetType("Britetec.VidosLite.ConfigManager.MainStartup").GetField("Options").SetValue(null, new CommandLineOptions());
                if (Directory.Exists(output))
                    Directory.Delete(output, true);
            }
            Assert.Contains("Error build config libs for devices", printed.ToString());
            Assert.Contains("missing-program.dll", printed.ToString());
        }
        /// <summary>The About dialog's update line once its check has answered.</summary>
        private static string AboutUpdateLine()
        {
            // The current context is saved so that clearing it affects only the dialog's load.
            var previous = System.Threading.SynchronizationContext.Current;
            using (var about = new Britetec.VidosLite.ConfigManager.Dialogs.InfoDialog())
            {
                // The check reports through the context of the thread that opened the dialog; Mono's WinForms context
                // posts to the first thread that made one, which no test pumps, so here it reports on its own thread.
                System.Threading.SynchronizationContext.SetSynchronizationContext(null);
                // OnLoad is invoked directly because the dialog is never shown; this is what
                // starts the update check.
                typeof(Form).GetMethod("OnLoad", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(about, new object[] { EventArgs.Empty });
                // The context is restored right after the load, so only the check started inside
                // OnLoad sees none.
                System.Threading.SynchronizationContext.SetSynchronizationContext(previous);
                // The private label holds the update line; an empty text means that no answer has
                // come yet.
                Label line = (Label)typeof(Britetec.VidosLite.ConfigManager.Dialogs.InfoDialog).GetField("m_labelVersionInfo", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(about);
                DateTime end = DateTime.Now.AddSeconds(15);
                // Messages are pumped for up to 15 seconds; on a timeout the empty text is
                // returned, so the caller's assertion fails with it.
                while (DateTime.Now < end && line.Text == "")
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(20);
                }
                return line.Text;
            }
        }

        [Fact]
        public void HorizontalNavigationBar_AtTheDefaultWindowWidth_SaveAndTheItemsAfterReloadLieWithinTheBar()
        {
            // Navigation bar position 0 (horizontal) in the main window's default size.
            using (Form form = new Form { Size = new System.Drawing.Size(1280, 800) })
            {
                try
                {
                    // The bar is shown in a real form of the main window's default size and
                    // messages are pumped once, so the layout has run before the items are
                    // measured.
                    MainNavigation navigation = new MainNavigation(Orientation.Horizontal);
                    form.Controls.Add(navigation.FormsControl);
                    form.Show();
                    Application.DoEvents();
                    foreach (string key in new[] { MainNavigation.MenuItems.save, MainNavigation.MenuItems.info, MainNavigation.MenuItems.liveVideo, MainNavigation.MenuItems.configRepository, MainNavigation.MenuItems.tableView, MainNavigation.MenuItems.export, MainNavigation.MenuItems.import })
                    {
                        Control item = navigation.Item(key);
                        // Each item's right edge must lie within its parent's client width; the
                        // message gives both numbers when one does not.
                        Assert.True(item.Right <= item.Parent.ClientSize.Width, key + " ends at " + item.Right + " of " + item.Parent.ClientSize.Width);
                    }
                    // The menus that open from the bar keep their texts.
                    Assert.False(navigation.Item(MainNavigation.MenuItems.close).LeftIconOnly);
                }
                finally
                {
                    // The static top-menu reference is reset so that no later test finds this
                    // form's control there.
                    Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TopMenu.TopMenuControl = null;
                }
            }
        }

        [Fact]
        public void VerticalNavigationBar_WithEveryItemShownAt1600x1000_EachItemLiesWithinTheBar()
        {
            using (Form form = new Form { Size = new System.Drawing.Size(1600, 1000) })
            {
                MainNavigation navigation = new MainNavigation(Orientation.Vertical);
                form.Controls.Add(navigation.FormsControl);
                form.Show();
                // As with --device in Expert mode: every toolbar item shows.
                navigation.ShowItems();
                Application.DoEvents();
                // The upper items in their panel, the bottom menus in theirs below it: none covers another or runs past the bar.
                foreach (Control item in navigation.FormsControl.Controls.Cast<Control>().SelectMany(panel => panel.Controls.Cast<Control>()).Where(i => i.Visible))
                    Assert.True(item.Bottom <= item.Parent.ClientSize.Height && item.Right <= item.Parent.ClientSize.Width, item.Text + " at " + item.Bounds + " of " + item.Parent.ClientSize);
            }
        }

        [Fact]
        public void SaveItem_ClickedAndDisabledByItsSave_ShowsGreyAgain()
        {
            using (Form form = new Form { Size = new System.Drawing.Size(1600, 1000) })
            {
                MainNavigation navigation = new MainNavigation(Orientation.Vertical);
                form.Controls.Add(navigation.FormsControl);
                form.Show();
                var save = navigation.Item(MainNavigation.MenuItems.save);
                // The item is disabled first so that its grey foreground and background can be
                // recorded as the reference colours.
                navigation.SetEnabled(MainNavigation.MenuItems.save, false);
                System.Drawing.Color grey = save.ForeColor, back = save.BackColor;
                // A change enables it; the pointer comes onto it and clicks it, and the save disables it
                // (SetSaveButtonState). Under Mono the disabled item keeps the focus and gets no MouseLeave.
                navigation.SetEnabled(MainNavigation.MenuItems.save, true);
                // The handler disables the item when it is clicked, as a save does.
                navigation.EventHandler(MainNavigation.MenuItems.save, (s, e) => navigation.SetEnabled(MainNavigation.MenuItems.save, false));
                var mouse = new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0);
                // The protected handlers are raised in the order of a real pointer entry and
                // click, at point 10,10 with the left button.
                foreach (var (name, args) in new (string, EventArgs)[] { ("OnMouseEnter", EventArgs.Empty), ("OnMouseDown", mouse), ("OnMouseUp", mouse), ("OnClick", mouse) })
                    typeof(Control).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(save, new object[] { args });
                // After the click the item must be disabled, not selected, and back in the
                // recorded colours, even though no MouseLeave follows.
                Assert.False(save.Enabled);
                Assert.False(save.Selected);
                Assert.Equal(grey, save.ForeColor);
                Assert.Equal(back, save.BackColor);
            }
        }

        [Fact]
        public void Output_ShowsTheProgramsLogLines()
        {
            Britetec.VidosLite.ConfigManager.Dialogs.OutputDialog.ShowOutputDialog();
            try
            {
                string marker = Guid.NewGuid().ToString("N");
                CmLog.Log(marker);
                // Single fails if the dialog was not opened or was opened twice.
                var dialog = Application.OpenForms.OfType<Britetec.VidosLite.ConfigManager.Dialogs.OutputDialog>().Single();
                RichTextBox output = (RichTextBox)typeof(Britetec.VidosLite.ConfigManager.Dialogs.OutputDialog).GetField("m_richTextBoxOutput", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
                // The dialog collects the lines and shows them about once a second.
                DateTime end = DateTime.Now.AddSeconds(5);
                // The test polls for up to 5 seconds, pumping messages so that the dialog's
                // periodic update can run.
                while (DateTime.Now < end && !output.Text.Contains(marker))
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(20);
                }
                // A line logged without a category appears with the "Info: " prefix.
                Assert.Contains("Info: " + marker, output.Text);
            }
            finally
            {
                // The dialog is closed even on failure, so the next test's Single finds at most
                // one.
                Britetec.VidosLite.ConfigManager.Dialogs.OutputDialog.CloseOutputDialog();
            }
        }

        [Fact]
        public void About_ShowsWhatTheUpdateServerAnswersAgainstTheProgramsVersion()
        {
            // A local update server (the second stand-in's HTTP port of this worktree) answering the latest version as plain text.
            string latest = "99.0.0.0";
            var server = new System.Net.HttpListener();
            // The prefix must match the ServerUrl set below; the listener answers on every path
            // under it.
            server.Prefixes.Add("http://127.0.0.1:20581/");
            server.Start();
            System.Threading.Tasks.Task.Run(() =>
            {
                // Stop makes GetContext throw; the exception is swallowed, and the loop ends once
                // IsListening is false.
                while (server.IsListening)
                {
                    try
                    {
                        var context = server.GetContext();
                        // The body is read from latest on each request, so changing latest between
                        // the two checks changes the server's answer.
                        byte[] body = System.Text.Encoding.ASCII.GetBytes(latest);
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            });
            try
            {
                Config.SetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/OnlineUpdate/ServerUrl", "http://127.0.0.1:20581/cm-version");
                Assert.Equal("Configuration Manager update available.", AboutUpdateLine());
                // An answer equal to the program's short version gives the up-to-date line.
                latest = VersionInfo.ShortVersion;
                Assert.Equal("Configuration Manager is up to date.", AboutUpdateLine());
            }
            finally
            {
                // Stopping the listener also ends the background loop.
                server.Stop();
            }
        }
    }
}
