using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using CommandLine;
using Britetec.VidosLite;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Utility;
using Xunit;

namespace ConfigManager.Tests
{
    /// <summary>
    /// The program's start: MainStartup.Main opens the main window under Xvfb and it closes
    /// cleanly; the command line and the AppConfig template the start rests on. The conf folder is
    /// redirected to a temporary one, so the user's settings stay untouched.
    /// </summary>
    public class StartTests : IDisposable
    {
        private static readonly string s_binConf = Path.Combine(Path.GetDirectoryName(typeof(ConfigManagerMainWindow).Assembly.Location), "conf");
        private readonly string m_conf = Path.Combine(Path.GetTempPath(), "cm-start-" + Guid.NewGuid().ToString("N"));
        private readonly string m_rootDatabase;

        public StartTests()
        {
            Directory.CreateDirectory(m_conf);
            Config.RedirectConfPath(m_conf, "");
            m_rootDatabase = PointRootDatabaseTo(Path.Combine(m_conf, "vdb.xml"));
        }

        public void Dispose()
        {
            Config.Shutdown();
            Config.RedirectConfPath("", "");
            PointRootDatabaseTo(m_rootDatabase);
            Directory.Delete(m_conf, true);
        }

        /// <summary>
        /// The main window's database (Config.SCPath) defaults to the conf folder's vdb.xml as it was when Config was first
        /// used, the user's, and the redirect does not move it: pointed at the test's folder (the path it replaced is
        /// returned), the start neither reads nor writes the user's database, which the password test would otherwise
        /// leave protected for the next run's starts to ask its password.
        /// </summary>
        internal static string PointRootDatabaseTo(string path)
        {
            var defaults = (System.Collections.Generic.Dictionary<string, string>)typeof(Config).GetField("m_defaults", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            string before = defaults[Config.CustomSystemConfig];
            defaults[Config.CustomSystemConfig] = path;
            return before;
        }

        private string AppConfigValue(string element)
        {
            // The program writes its config files encrypted; they are read back through its own reader.
            Britetec.SystemData.SystemDataFileClient file = new Britetec.SystemData.SystemDataFileClient(Path.Combine(m_conf, "AppConfig.xml"), new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion), true);
            string value = file.GetElementAsNode("//" + element)?.InnerText;
            file.Disconnect();
            return value;
        }

        private static string Texts(Control control)
        {
            return string.Join(" ", control.Controls.Cast<Control>().Select(c => c.Text + " " + Texts(c)));
        }

        [Fact]
        public void Main_OpensWindowWithNavigation_AndClosesCleanly()
        {
            string[] items = null;
            string pidWhileRunning = null;
            string failure = null;
            ConfigManagerMainWindow shown = ShowMainWindow(out Thread ui);
            if (shown != null)
            {
                shown.Invoke(new Action(() =>
                {
                    items = new[] { MainNavigation.MenuItems.network, MainNavigation.MenuItems.devices, MainNavigation.MenuItems.preferences }
                        .Where(key => shown.MainNavigation.Item(key) != null).ToArray();
                    pidWhileRunning = AppConfigValue("PID");
                    shown.Close();
                }));
            }
            else
            {
                // A start that failed shows its message box; its text is the failure, and closing
                // it lets Main return.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    failure += form.Text + ": " + Texts(form) + "\n";
                    form.BeginInvoke(new Action(form.Close));
                }
            }
            Assert.True(ui.Join(TimeSpan.FromSeconds(45)), "Main did not return after the window was closed");
            Assert.True(shown != null, "no main window: " + failure);

            Assert.False(shown.KilledInConstructor);
            Assert.False(shown.AppStarting);
            Assert.Equal(3, items.Length);
            Assert.Equal(System.Diagnostics.Process.GetCurrentProcess().Id.ToString(), pidWhileRunning);
            // A clean end leaves no process ID behind, so the next start does not report a crash.
            Assert.Equal("0", AppConfigValue("PID"));
        }

        /// <summary>Starts MainStartup.Main on a thread of its own, as the program does; the main window once shown (null
        /// when it did not show within 60 s).</summary>
        internal static ConfigManagerMainWindow ShowMainWindow(out Thread ui)
        {
            ConfigManagerMainWindow shown = null;
            ui = new Thread(() => typeof(ConfigManagerMainWindow).Assembly.GetType("Britetec.VidosLite.ConfigManager.MainStartup").GetMethod("Main").Invoke(null, new object[] { new[] { "--dontCheckConcurrentApp" } }));
            // A start that hangs must not keep the test run alive.
            ui.IsBackground = true;
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            DateTime end = DateTime.Now.AddSeconds(60);
            while (DateTime.Now < end && ui.IsAlive && shown == null)
            {
                // While Mono creates the handle, IsHandleCreated is true before the window's thread is recorded (InvokeRequired
                // false): Invoke would then run here, on the test's thread, beside the window's own.
                ConfigManagerMainWindow window = GlobalState.Instance.MainWindow;
                if (window != null && window.IsHandleCreated && window.InvokeRequired && (bool)window.Invoke(new Func<bool>(() => window.Visible)))
                    shown = window;
                Thread.Sleep(200);
            }
            return shown;
        }

        [Fact]
        public void Main_ShowsTheCrashDialogForAnExceptionOnTheUiThread_AndKeepsRunning()
        {
            ConfigManagerMainWindow shown = ShowMainWindow(out Thread ui);
            Assert.NotNull(shown);
            Form crashDialog = null;
            try
            {
                // An exception of a window message (Mono drops those of BeginInvoke callbacks).
                bool thrown = false;
                PaintEventHandler crash = (s, e) => { if (!thrown) { thrown = true; throw new InvalidOperationException("menus test crash"); } };
                shown.Invoke(new Action(() => { shown.Paint += crash; shown.Invalidate(); }));
                DateTime end = DateTime.Now.AddSeconds(20);
                while (DateTime.Now < end && crashDialog == null)
                {
                    Thread.Sleep(200);
                    crashDialog = (Form)shown.Invoke(new Func<Form>(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f is Britetec.VidosLite.ConfigManager.Dialogs.CrashHandlerDialog)));
                }
                Assert.NotNull(crashDialog);
                Assert.Contains("menus test crash", Texts(crashDialog));
                // Each run of Main in this process registered the handler once: every dialog is closed.
                end = DateTime.Now.AddSeconds(10);
                while (DateTime.Now < end && crashDialog != null)
                {
                    crashDialog.Invoke(new Action(() => crashDialog.DialogResult = DialogResult.OK));
                    Thread.Sleep(500);
                    crashDialog = (Form)shown.Invoke(new Func<Form>(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f is Britetec.VidosLite.ConfigManager.Dialogs.CrashHandlerDialog && f.Visible)));
                }
            }
            finally
            {
                shown.BeginInvoke(new Action(shown.Close));
                Assert.True(ui.Join(TimeSpan.FromSeconds(45)), "Main did not return after the window was closed");
            }
        }

        [Fact]
        public void Main_AsksOnceForThePasswordOfAProtectedDatabase_AndOpensItWithTheRightOne()
        {
            // A database exported with a password (File › Export VDB…) put in place, and the unprotected backup of an earlier run beside it.
            string device = "<system><devices><device id='dev1'><url>rcpp://127.0.0.1</url><name>{0}</name><group></group></device></devices></system>";
            Britetec.SystemData.SystemDataFileClient.writeAes(Path.Combine(m_conf, "vdb.xml"), string.Format(device, "Protected cam"), SecureStringTools.SecureString("topsecret"));
            Britetec.SystemData.SystemDataFileClient.writeAes(Path.Combine(m_conf, "vdb.bak"), string.Format(device, "Backup cam"), new System.Security.SecureString());
            var labels = new System.Collections.Generic.List<string>();
            ConfigManagerMainWindow shown = null;
            Thread ui = new Thread(() => typeof(ConfigManagerMainWindow).Assembly.GetType("Britetec.VidosLite.ConfigManager.MainStartup").GetMethod("Main").Invoke(null, new object[] { new[] { "--dontCheckConcurrentApp" } }));
            ui.IsBackground = true;
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            try
            {
                DateTime end = DateTime.Now.AddSeconds(60);
                while (DateTime.Now < end && ui.IsAlive && shown == null)
                {
                    // The user answers each password request: a wrong password first, then the right one.
                    foreach (var dialog in Application.OpenForms.OfType<Britetec.VidosLite.ConfigManager.Dialogs.PasswordInputDialog>().Where(d => d.Visible && d.InvokeRequired && d.Tag == null).ToList())
                    {
                        dialog.Invoke(new Action(() =>
                        {
                            labels.Add(dialog.Label.Text);
                            dialog.Tag = true;
                            dialog.PasswordControl.TextBoxPassword1.Text = labels.Count == 1 ? "wrong" : "topsecret";
                            dialog.DialogResult = DialogResult.OK;
                        }));
                    }
                    ConfigManagerMainWindow window = GlobalState.Instance.MainWindow;
                    if (window != null && window.IsHandleCreated && window.InvokeRequired && (bool)window.Invoke(new Func<bool>(() => window.Visible)))
                        shown = window;
                    Thread.Sleep(200);
                }
                Assert.NotNull(shown);
                Assert.Equal(2, labels.Count);
                Assert.Equal(ConfigManagerMainWindow.InvalidPass, labels[1]);
                Assert.Equal("Protected cam", Config.GetValue(Config.ConfigFile.System, "/system/devices/device/name", ""));
                // Kept as the database's password: its other opens ask nothing, and its writes keep it protected.
                Assert.Equal("topsecret".Length, Britetec.SystemData.SystemDataFileClient.Password.Length);
            }
            finally
            {
                shown?.BeginInvoke(new Action(shown.Close));
                Assert.True(ui.Join(TimeSpan.FromSeconds(45)), "Main did not return after the window was closed");
                Britetec.SystemData.SystemDataFileClient.Password = new System.Security.SecureString();
                Britetec.SystemData.SystemDataFileClient.OnPasswordRequest = null;
            }
        }

        /// <summary>
        /// After a message box (the storage page's questions) the window has the keyboard focus again, so F5
        /// reaches it; under Xvfb, as on a machine without a window manager, no window had it and F5 reloaded nothing.
        /// </summary>
        [Fact]
        public void Main_GivesTheFocusBackToTheWindowWhenAMessageBoxCloses()
        {
            ConfigManagerMainWindow shown = ShowMainWindow(out Thread ui);
            try
            {
                Assert.NotNull(shown);
                bool[] focus = (bool[])shown.Invoke(new Func<bool[]>(() =>
                {
                    shown.Focus();
                    bool before = shown.ContainsFocus;
                    var no = new System.Windows.Forms.Timer { Interval = 500 };
                    no.Tick += (o, e) => Application.OpenForms.OfType<Britetec.VidosLite.ConfigManager.Dialogs.MessageIxdalinDialog>().ToList().ForEach(f => f.DialogResult = DialogResult.No);
                    no.Start();
                    Britetec.VidosLite.ConfigManager.Dialogs.TopMostMessageBox.Show("Do you really want to proceed?", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    no.Stop();
                    return new[] { before, shown.ContainsFocus };
                }));
                Assert.Equal(new[] { true, true }, focus);
            }
            finally
            {
                shown?.BeginInvoke(new Action(shown.Close));
                Assert.True(ui.Join(TimeSpan.FromSeconds(45)), "Main did not return after the window was closed");
            }
        }

        /// <summary>
        /// After a click on a navigation item the item of the page shown is marked, and Table View while its table
        /// is open; the click's own toggle (ListItem.OnMouseUp, after the handlers) undid the mark the handlers had set.
        /// A click on the page's item under the open table closes the table (the view did not change, so nothing did).
        /// </summary>
        [Fact]
        public void Main_ANavigationClickMarksThePageShownAndTableViewWhileTheTableIsOpen()
        {
            ConfigManagerMainWindow shown = ShowMainWindow(out Thread ui);
            try
            {
                Assert.NotNull(shown);
                string[] marked = { MainNavigation.MenuItems.cbsConnect, MainNavigation.MenuItems.network, MainNavigation.MenuItems.devices, MainNavigation.MenuItems.tableView };
                foreach (var (key, expected) in new[] { (MainNavigation.MenuItems.network, "0100"), (MainNavigation.MenuItems.tableView, "table 0101"),
                    (MainNavigation.MenuItems.network, "0100"), (MainNavigation.MenuItems.tableView, "table 0101"), (MainNavigation.MenuItems.tableView, "0100"),
                    (MainNavigation.MenuItems.devices, "0010"), (MainNavigation.MenuItems.cbsConnect, "1000") })
                {
                    // Apart from a double click; Click (its handlers) and then MouseUp, as Mono delivers a click.
                    Thread.Sleep(SystemInformation.DoubleClickTime + 100);
                    string marks = (string)shown.Invoke(new Func<string>(() =>
                    {
                        foreach (string name in new[] { "OnClick", "OnMouseUp" })
                            typeof(Control).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(shown.MainNavigation.Item(key), new object[] { new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0) });
                        return (shown.TryGetGridView(out _) ? "table " : "") + string.Concat(marked.Select(m => shown.MainNavigation.IsSelected(m) ? "1" : "0"));
                    }));
                    Assert.True(expected == marks, key + ": " + marks);
                }
            }
            finally
            {
                shown?.BeginInvoke(new Action(shown.Close));
                Assert.True(ui.Join(TimeSpan.FromSeconds(45)), "Main did not return after the window was closed");
            }
        }

        [Fact]
        public void CommandLine_SlashOptionsAndRepeatedDevices()
        {
            string[] args = CommandLineOptions.PreprocessCommandLineArgs(new[]
            {
                "/lang:de", "--device", "rcpp://127.0.0.1:17560", "--device=rcpp://127.0.0.1:17561", "/dontCheckConcurrentApp"
            });

            Assert.Equal(new[] { "--lang", "de", "--dontCheckConcurrentApp", "--device", "rcpp://127.0.0.1:17560,rcpp://127.0.0.1:17561" }, args);
            CommandLineOptions options = null;
            CommandLine.Parser.Default.ParseArguments<CommandLineOptions>(args).WithParsed(o => options = o);
            Assert.Equal(new[] { "rcpp://127.0.0.1:17560", "rcpp://127.0.0.1:17561" }, options.Devices);
            Assert.True(options.DontCheckConcurrentApp);
        }

        [Fact]
        public void CommandLine_PathValuesStayValues()
        {
            string[] args = CommandLineOptions.PreprocessCommandLineArgs(new[]
            {
                "--configLibsOutputPath", "/home/user/libs", "/webapps-host-server-root=/srv/x", "/buildConfigLibs"
            });

            Assert.Equal(new[] { "--configLibsOutputPath", "/home/user/libs", "--webapps-host-server-root", "/srv/x", "--buildConfigLibs" }, args);
        }

        [Fact]
        public void ExternalUrl_BecomesDeviceWithCameraLine()
        {
            CommandLineOptions options = new CommandLineOptions();

            options.ParseExternalUrl("https://192.0.2.10/?btcmLine=2&mac=00:07:5f&btcmPage=vca");

            Assert.Equal("vca", options.Page);
            Assert.True(options.DontCheckConcurrentApp);
            string device = options.Devices.Single();
            Assert.Contains("192.0.2.10", device);
            Assert.Contains("line=2", device);
            Assert.DoesNotContain("mac", device);
        }

        [Fact]
        public void AppConfigTemplate_IsCopiedOnce_AndLetsPlainConnectionsThrough()
        {
            Assert.True(File.Exists(Path.Combine(s_binConf, "AppConfig.xml")));

            Assert.True(Config.Init());
            Assert.True(Config.OpenConfigFile(Config.ConfigFile.AppConfig));
            CMSecurity.Init();
            Assert.Equal(CMSecurity.EncryptionEn.Optional, CMSecurity.EncryptConnection);
            Assert.Equal(CMSecurity.ConnectionReqStatus.Success, CMSecurity.EncryptionPassed("rcpp"));

            // The user's copy is kept at the next start.
            Config.SetInt32Value(Config.ConfigFile.AppConfig, "/config/ConfigManager/Security/Encryption", (int)CMSecurity.EncryptionEn.Required);
            // Config writes a second after a change and Shutdown drops what is not yet written; the program flushes first.
            Config.Flush(Config.ConfigFile.AppConfig, true);
            Config.Shutdown();
            Assert.True(Config.Init());
            Assert.Equal("2", AppConfigValue("Encryption"));
            Assert.True(File.Exists(Path.Combine(m_conf, "vdb.xml")));
        }
    }
}
