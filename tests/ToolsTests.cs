/*
 * These tests drive the expert consoles and the running main window, each in its own temporary
 * conf folder. The constructor creates that folder and points Config and the root database at it,
 * and Dispose undoes both and deletes the folder. Enter reaches SystemConsole's private input box,
 * output box and KeyUp handler by reflection to type a command, then waits for the output. The two
 * main-window tests get the window and its UI thread from StartTests.ShowMainWindow. They reach
 * the window only through Invoke, and they close it in finally and wait for its thread to end.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Britetec.VidosLite;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Xunit;
using StandIn = DeviceStandIn.Device;

namespace ConfigManager.Tests
{
    /// <summary>
    /// The expert tools: the device console and the app config console (SystemConsole), and the
    /// remote-control commands and File › Log out on the running main window. The conf folder is a temporary one.
    /// </summary>
    public class ToolsTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so every test instance gets a folder
        /// of its own.
        /// </summary>
        private readonly string m_conf = Path.Combine(Path.GetTempPath(), "cm-tools-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Keeps what PointRootDatabaseTo returned, so that Dispose can point the root database
        /// back there.
        /// </summary>
        private readonly string m_rootDatabase;

        public ToolsTests()
        {
            Directory.CreateDirectory(m_conf);
            Config.RedirectConfPath(m_conf, "");
            m_rootDatabase = StartTests.PointRootDatabaseTo(Path.Combine(m_conf, "vdb.xml"));
        }

        public void Dispose()
        {
            // Config is shut down while it still points at the temporary folder, and the folder is
            // deleted only after both redirections are undone.
            Config.Shutdown();
            Config.RedirectConfPath("", "");
            StartTests.PointRootDatabaseTo(m_rootDatabase);
            Directory.Delete(m_conf, true);
        }

        /// <summary>Types the command into the console and presses Enter, then shows what the console printed until it holds the text.</summary>
        private static string Enter(SystemConsole console, string command, string until)
        {
            // Renaming these private members in SystemConsole makes GetField or GetMethod return
            // null, and the helper then throws a NullReferenceException.
            TextBox input = (TextBox)typeof(SystemConsole).GetField("m_textBoxInput", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(console);
            RichTextBox output = (RichTextBox)typeof(SystemConsole).GetField("m_richTextBoxOutput", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(console);
            input.Text = command;
            // The KeyUp handler is called directly with Return, as a real key press in the input
            // box would call it.
            typeof(SystemConsole).GetMethod("m_textBoxInput_KeyUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(console, new object[] { input, new KeyEventArgs(Keys.Return) });
            DateTime end = DateTime.Now.AddSeconds(10);
            // Messages are pumped so the console can update its output; after 10 seconds the text
            // is returned anyway and the caller's assertion fails. An empty until returns at once,
            // because every string contains "".
            while (DateTime.Now < end && !output.Text.Contains(until))
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return output.Text;
        }

        [Fact]
        public async Task DeviceConsoleShowsTheDevicesAnswerToAnRcppCommand()
        {
            // Initialises the device types only when none are loaded, so running several tests
            // does not initialise them twice.
            if (DeviceTypes.DeviceTypeInfo.Count == 0)
            {
                DeviceTypes.Init();
            }
            DeviceManager.Init(new Sanford.Threading.DelegateQueue());
            CMSecurity.EncryptConnection = CMSecurity.EncryptionEn.Optional;
            using (var standIn = StandIn.Start(new[] { "--user", "service", "--password", "pw" }))
            {
                // The user name and password in the URL match the ones StandIn was started with,
                // and the port is the one it listens on.
                var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "", new Url($"rcpp://service:pw@127.0.0.1:{standIn.RcpPort}"));
                await device.Connect();
                using (var console = new SystemConsole())
                {
                    // Creating the control first makes its text boxes usable before a command is
                    // typed.
                    console.CreateControl();
                    console.Device = device;
                    // Waits for "received:" so that the text checked below holds the answer line
                    // with host, port, command and reply.
                    string shown = Enter(console, "rcpp:00241430n0", "received:");
                    Assert.Contains($"127.0.0.1:{standIn.RcpPort}. rcpp:00241430n0 received: FakeCam", shown);
                }
                // Disposed inside the using block, so the connection closes before StandIn stops.
                device.Dispose();
            }
        }

        [Fact]
        public void AppConfigConsoleWritesAValueAndReadsItBack()
        {
            // The start opens the user's AppConfig (here in the temporary conf folder).
            Config.Init();
            // The console below reads and writes AppConfig, so the file must already be open.
            Assert.True(Config.OpenConfigFile(Config.ConfigFile.AppConfig));
            using (var console = new SystemConsole { ConfigFile = Config.ConfigFile.AppConfig })
            {
                console.CreateControl();
                // Copy before any value was received copies nothing.
                typeof(SystemConsole).GetMethod("m_toolStripButtonCopyReceivedValue_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(console, new object[] { null, EventArgs.Empty });
                // A value after the path writes it; the empty until means Enter does not wait, and
                // Config is then read directly.
                Enter(console, "xpath:/config/ConfigManager/ToolsTest Entrance hall", "");
                Assert.Equal("Entrance hall", Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/ToolsTest", ""));
                // The same path without a value asks for the stored value.
                string shown = Enter(console, "xpath:/config/ConfigManager/ToolsTest", "received:");
                Assert.Contains("xpath:/config/ConfigManager/ToolsTest received: Entrance hall", shown);
            }
        }

        [Fact]
        public void ARemoteControlCommandSwitchesThePageOfTheRunningMainWindow()
        {
            ConfigManagerMainWindow shown = StartTests.ShowMainWindow(out Thread ui);
            Assert.NotNull(shown);
            // Starts at All, so a selection that was never read cannot pass as Devices.
            CM_Resource page = CM_Resource.All;
            try
            {
                // Invoke is synchronous, so the selection read next sees the result of the
                // finished command.
                shown.Invoke(new Action(() => RemoteControl.Instance.ParseCommands("SelectResource:Devices", true)));
                shown.Invoke(new Action(() =>
                {
                    page = GlobalState.Instance.MainViewResource.GetSelectedResource();
                }));
            }
            finally
            {
                // Close is queued on the UI thread, and Join allows up to 45 s for the main thread
                // to return.
                shown.BeginInvoke(new Action(shown.Close));
                Assert.True(ui.Join(TimeSpan.FromSeconds(45)), "Main did not return after the window was closed");
            }
            // Checked after the finally block, so a wrong page still lets the window close first.
            Assert.Equal(CM_Resource.Devices, page);
        }

        [Fact]
        public void LoggingOutOfTheRemotePortalShowsMyDevicesAgain()
        {
            ConfigManagerMainWindow shown = StartTests.ShowMainWindow(out Thread ui);
            Assert.NotNull(shown);
            // The message of the settings pane (My Devices with nothing selected) once it starts with the text, after a click on the navigation item.
            Func<string, string, string> click = (key, text) =>
            {
                // OnClick is called by reflection on the navigation item, as a mouse click would
                // call it.
                shown.Invoke(new Action(() => typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(shown.MainNavigation.Item(key), new object[] { EventArgs.Empty })));
                string message = null;
                // Polls every 200 ms for up to 10 s; a null message, including one from a missing
                // tab control or message item, counts as empty text.
                for (DateTime until = DateTime.Now.AddSeconds(10); DateTime.Now < until && !(message ?? "").StartsWith(text); Thread.Sleep(200))
                    message = (string)shown.Invoke(new Func<string>(() => GlobalState.Instance.MainViewResource.GetSelectedIResourceView().IConfigView.DynTabControl?.InfoMessageItem?.Message));
                return message;
            };
            try
            {
                // Connect first shows the connecting message, and logging out should then return
                // to My Devices with nothing selected.
                Assert.Equal("Connecting to Remote Portal...", click(MainNavigation.MenuItems.cbsConnect, "Connecting"));
                Assert.StartsWith("Please select a device", click(MainNavigation.MenuItems.cbsLogout, "Please select a device"));
                Assert.True((bool)shown.Invoke(new Func<bool>(() => shown.MainNavigation.IsSelected(MainNavigation.MenuItems.devices))));
            }
            finally
            {
                // Same shutdown as above, run even when an assertion failed.
                shown.BeginInvoke(new Action(shown.Close));
                Assert.True(ui.Join(TimeSpan.FromSeconds(45)), "Main did not return after the window was closed");
            }
        }
    }
}
