/*
 * Starts the desktop application. It first restricts where native DLLs are loaded from and parses
 * the command line. It then does one of three things: builds config libraries and quits, hands an
 * "openidc" callback to a running instance over a named pipe, or goes on to start the GUI. Before
 * the main window is built, it looks for another copy of the same executable, bringing that window
 * forward and returning, and refuses to start beside any other process listed in m_appDict unless
 * told not to check. The static Options object is filled first and read by every later step,
 * including the crash handlers, which write a text log and, when enabled, a full-memory dump.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;
using CommandLine;
using Britetec.VidosLite.ConfigManager.Components.Testing;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager
{
    internal class MainStartup
    {
        /// <summary>
        /// Flags for SetDefaultDllDirectories, OR-ed in Main so native libraries resolve only from
        /// the application folder and System32.
        /// </summary>
        private const uint LOAD_LIBRARY_SEARCH_APPLICATION_DIR = 512u;
        private const uint LOAD_LIBRARY_SEARCH_SYSTEM32 = 2048u;
        /// <summary>
        /// Command for ShowWindow that restores a minimized window to its previous size and
        /// position.
        /// </summary>
        private const int SW_RESTORE = 9;

        [DllImport("user32", EntryPoint = "SetForegroundWindow")]
        private static extern int SetForegroundWindow(IntPtr hwnd);

        [DllImport("user32", EntryPoint = "IsIconic")]
        private static extern int IsIconic(IntPtr hwnd);

        [DllImport("user32", EntryPoint = "OpenIcon")]
        private static extern int OpenIcon(IntPtr hwnd);

        [DllImport("user32", EntryPoint = "ShowWindow")]
        private static extern int ShowWindow(IntPtr hwnd, int mode);

        [DllImport("kernel32", EntryPoint = "SetDefaultDllDirectories", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetDefaultDllDirectories(uint directoryFlags);

        [DllImport("dbghelp.dll", EntryPoint = "MiniDumpWriteDump")]
        public static extern bool MiniDumpWriteDump(IntPtr hProcess, int ProcessId, IntPtr hFile, int DumpType, IntPtr ExceptionParam, IntPtr UserStreamParam, IntPtr CallackParam);

        /// <summary>
        /// Created in Main unless m_library is set, and closed and cleared once the main window has
        /// been constructed.
        /// </summary>
        public static SplashScreen SplashScreenDlg = null;
        /// <summary>
        /// Holds the parsed command line, or a default-constructed instance when parsing failed or
        /// produced nothing; Main guarantees it is non-null before the GUI stage starts.
        /// </summary>
        public static CommandLineOptions Options = null;
        public static bool m_library = false;
        /// <summary>
        /// Set when another copy runs in external devices mode, or when a process from m_appDict is
        /// found while the concurrency check is switched off.
        /// </summary>
        public static bool m_concurrentAppRunning = false;

        private static readonly Version Windows8 = new Version(6, 2);

        /// <summary>
        /// Maps process names to the display names used in the "cannot run in parallel" message;
        /// Main skips the entry equal to the current process name.
        /// </summary>
        private static Dictionary<string, string> m_appDict = new Dictionary<string, string>()
        {
            { "Garnerex.DormeTra.ConfigManager", "Configuration Manager" },
            { "VL_ConfigManager", "Configuration Manager" },
            { "CmLibApp", "Configuration Manager lib wrapper" },
            { "ConfigClient", "GARTEVO Configuration Client" }
        };

        /// <summary>
        /// True only when at least one device was passed on the command line; it reads Options, so
        /// it must not be used before Main has filled that field.
        /// </summary>
        internal static bool ExternalDevicesMode
        {
            get { return Options.Devices != null && Options.Devices.Count() > 0; }
        }

        private static string ProcessName
        {
            get
            {
                string executablePath = Application.ExecutablePath;
                int separatorIndex = executablePath.LastIndexOfAny(new[] { '\\', '/' });
                string fileName = separatorIndex > 0 ? executablePath.Substring(separatorIndex + 1) : executablePath;
                // Drops the last four characters, the ".exe" extension, so the result matches what
                // Process.GetProcessesByName expects. A path without a separator is used whole.
                return fileName.Substring(0, fileName.Length - 4);
            }
        }

        public static string DumpFilePath
        {
            get { return Config.GetDumpfilePath(Config.App.ConfigManager); }
        }

        /// <summary>
        /// Looks the text up under the "MainStartup" context, so the English string itself acts as
        /// the translation key.
        /// </summary>
        private static string tr(string text)
        {
            return Britetec.Translator.Translate("MainStartup", text);
        }

        /// <summary>
        /// The format string is translated before the names are inserted, so a translation must
        /// keep both the {0} and {1} placeholders.
        /// </summary>
        private static string GetErrorMessage(string app, string app2)
        {
            return string.Format(tr("\"{0}\" and \"{1}\" cannot run in parallel. Please close the application and start it again as a single instance"), app, app2);
        }

        /// <summary>
        /// Produces "&lt;dump dir&gt;\config_manager-&lt;UTC time as
        /// yyyy-MM-dd_HH.mm.ss&gt;_(UTC)_(V&lt;product version&gt;)." with a trailing dot, so
        /// callers append "log" or "dmp" and both files from one crash share a base name.
        /// </summary>
        private static string CreateCrashFilePathName(DateTime time)
        {
            return DumpFilePath + "\\config_manager-"
                + time.ToUniversalTime().ToString("yyyy-MM-dd_HH.mm.ss", DateTimeFormatInfo.InvariantInfo)
                + "_(UTC)_(V" + Application.ProductVersion + ").";
        }

        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                // SetDefaultDllDirectories exists in kernel32 only from Windows 8 (6.2) on, so
                // calling it on older systems, or outside Windows, would fail.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= Windows8)
                {
                    SetDefaultDllDirectories(LOAD_LIBRARY_SEARCH_APPLICATION_DIR | LOAD_LIBRARY_SEARCH_SYSTEM32);
                }

                // Opens the start-up test marker that is closed by TestProcessor.End and Close
                // after the message loop ends.
                TestProcessor.Begin(TPTestEn.StartApp);

                string[] preprocessedArgs = CommandLineOptions.PreprocessCommandLineArgs(args);
                ParserResult<CommandLineOptions> parserResult = Parser.Default.ParseArguments<CommandLineOptions>(preprocessedArgs);
                // A parse error leaves Options null here, and the block below is skipped entirely.
                parserResult
                    .WithParsed(o => { Options = o; })
                    .WithNotParsed(errs => { Options = null; });

                if (Options != null)
                {
                    // Build mode runs without any window: it writes device and preference
                    // libraries, reporting each failure separately, and quits even if one failed.
                    if (Options.BuildConfigLibs)
                    {
                        if (!PathFileTools.CreateDirectory(Options.ConfigLibsOutputPath, false))
                        {
                            Console.WriteLine("Error create output directory " + Options.ConfigLibsOutputPath);
                            return;
                        }
                        Console.WriteLine("Build config libs...");
                        if (!ConfigXmlCollection.BuildConfigLibs(CollectionType.Devices, Options.ConfigLibsOutputPath, Options.ReferencedAssemblyPath))
                        {
                            Console.WriteLine("Error build config libs for devices");
                        }
                        if (!ConfigXmlCollection.BuildConfigLibs(CollectionType.Preferences, Options.ConfigLibsOutputPath, Options.ReferencedAssemblyPath))
                        {
                            Console.WriteLine("Error build config libs for preferences");
                        }
                        Console.WriteLine("Build config libs done.");
                        return;
                    }

                    if (Options.Wait > 0)
                    {
                        // Wait is in seconds, so a value of 3 pauses start-up for 3000 ms.
                        System.Threading.Thread.Sleep(Options.Wait * 1000);
                    }

                    if (Options.HttpACL || Options.Cert)
                    {
                        TopMostMessageBox.Show("HTTP Listener ACL registration not supported!");
                        return;
                    }

                    if (Options.TestAut)
                    {
                        Settings.Settings.TestAut = true;
                    }

                    if (!string.IsNullOrEmpty(Options.Url) && Options.Url.StartsWith(ConfigManagerMainWindow.paramUrl))
                    {
                        string url = Uri.UnescapeDataString(Options.Url.Substring(ConfigManagerMainWindow.paramUrl.Length));
                        // An "openidc" callback belongs to an instance that is already running.
                        // For "openidc/pipe1/cb", openIdPath is "/pipe1/cb", the trimmed path
                        // gives slashIndex 5, and the pipe name is "pipe1"; the whole path is sent
                        // and this process exits.
                        if (url.StartsWith("openidc"))
                        {
                            string openIdPath = url.Substring("openidc".Length);
                            string trimmedPath = openIdPath.TrimStart(new char[] { '/' });
                            int slashIndex = trimmedPath.IndexOf("/");
                            if (slashIndex > 0)
                            {
                                string pipeName = trimmedPath.Substring(0, slashIndex);
                                NamedPipe.WriteToNamedPipe(openIdPath, pipeName);
                                WindowHelper.BringToFront();
                                Environment.Exit(0);
                            }
                        }
                        // Reached for any other URL, and for an "openidc" URL with no pipe
                        // segment, which is then parsed as a plain https address.
                        Options.ParseExternalUrl("https://" + url);
                    }
                }

                if (Options == null)
                {
                    Options = new CommandLineOptions();
                }

                // The handlers are attached before the splash screen exists, so failures from the
                // first form on are already logged or dumped.
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
                // Must run before any form or control is created, which is why it comes ahead of
                // the splash screen.
                Application.EnableVisualStyles();
                Application.DoEvents();

                if (!m_library)
                {
                    SplashScreenDlg = new SplashScreen();
                    SplashScreenDlg.Show();
                    SplashScreenDlg.Update();
                }

                string processName = ProcessName;
                // The result includes this process as well, so its own id is skipped in the loop
                // below.
                Process[] processes = Process.GetProcessesByName(processName);
                if (!m_library)
                {
                    int[] ownProcessIds = new int[] { Process.GetCurrentProcess().Id };
                    foreach (Process process in processes)
                    {
                        if (ownProcessIds.Contains(process.Id))
                            continue;

                        // With devices given, a second copy is allowed and only flagged. Otherwise
                        // the first copy that owns a main window is restored and focused, and this
                        // process returns without starting. Copies without a window are ignored.
                        if (ExternalDevicesMode)
                        {
                            m_concurrentAppRunning = true;
                        }
                        else if (process.MainWindowHandle != IntPtr.Zero)
                        {
                            if (IsIconic(process.MainWindowHandle) != 0)
                            {
                                ShowWindow(process.MainWindowHandle, SW_RESTORE);
                            }
                            SetForegroundWindow(process.MainWindowHandle);
                            return;
                        }
                    }
                }

                // Any listed process other than this executable counts as a conflict. The thrown
                // exception ends start-up through the catch block, which shows the message.
                foreach (KeyValuePair<string, string> app in m_appDict.Where(k => k.Key != processName))
                {
                    processes = Process.GetProcessesByName(app.Key);
                    if (processes.Length != 0)
                    {
                        m_concurrentAppRunning = true;
                        if (!Options.DontCheckConcurrentApp)
                        {
                            string message = GetErrorMessage(m_appDict.ContainsKey(processName) ? m_appDict[processName] : processName, m_appDict[app.Key]);
                            throw new ApplicationException(message);
                        }
                    }
                }

                ProgressManager.SendProgressEvent(ProgressManagerEventType.StartApp, 0, "Initializing logger");
                ProgressManager.SendProgressEvent(ProgressManagerEventType.StartApp, "Loading translation files");

                if (string.IsNullOrEmpty(Options.Language))
                {
                    // The language is chosen before the translator is built, so later tr calls use
                    // it.
                    Options.Language = Ut.GetLanguage();
                }
                Britetec.Translator translator = new Britetec.Translator(Config.GetBinDirectory() + "\\ConfigManager_", Options.Language);

                // Config.Init runs only after the translator is set up, so its failure message can
                // be translated.
                Config.AbortIfSdSystemNotFound = false;
                if (!Config.Init())
                {
                    throw new ApplicationException(tr("Failed to load configuration."));
                }

                ConfigManagerMainWindow mainWindow = new ConfigManagerMainWindow(args);
                GlobalState.Instance.MainWindow = mainWindow;

                // The splash stays up while the main window constructor runs and is closed only
                // afterwards.
                if (SplashScreenDlg != null)
                {
                    SplashScreenDlg.Close();
                    SplashScreenDlg.Dispose();
                    SplashScreenDlg = null;
                }

                if (!m_library && !mainWindow.KilledInConstructor)
                {
                    // A command-line request for dumps wins. Otherwise the stored setting is
                    // copied in before the message loop, so the crash handlers read the final
                    // value from Options.
                    if (!Options.WriteMiniDump)
                    {
                        Options.WriteMiniDump = Settings.Settings.WriteMiniDump;
                    }
                    Application.Run((Form)GlobalState.Instance.MainWindow);
                }

                TestProcessor.End(TPTestEn.StopApp);
                TestProcessor.Close();
            }
            catch (Exception ex)
            {
                // In library mode the host receives the exception unchanged. Otherwise it becomes
                // a single error box and Main returns.
                if (m_library)
                {
                    throw;
                }
                MessageBox.Show(ex.Message, tr("Software cannot be started"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            // The dialog names the log file written here, beside the dump of the same time.
            DateTime time = DateTime.Now;
            WriteCrashLog(time, e.Exception);
            CreateMiniDump(time);
            // Once the dialog is closed, Windows Forms keeps the message loop running, because
            // this handler counts the exception as handled.
            CrashHandlerDialog dialog = new CrashHandlerDialog(e.Exception.ToString());
            dialog.ShowDialog();
            dialog.Dispose();
        }

        private static void WriteCrashLog(DateTime time, Exception e)
        {
            if (!Directory.Exists(DumpFilePath))
            {
                Directory.CreateDirectory(DumpFilePath);
            }
            // StreamWriter with a plain path overwrites an existing file of the same name.
            using (TextWriter writer = new StreamWriter(CreateCrashFilePathName(time) + "log"))
            {
                writer.Write(e.ToString());
            }
        }

        /// <summary>
        /// For exceptions outside the UI thread, only a dump is attempted, with no log file or
        /// dialog.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            CreateMiniDump();
        }

        private static void CreateMiniDump()
        {
            CreateMiniDump(DateTime.Now);
        }

        private static void CreateMiniDump(DateTime time)
        {
            // Dumps are opt-in because a full-memory dump can be as large as the process; dbghelp.dll
            // exists on Windows only.
            if (!Options.WriteMiniDump || Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return;
            }
            if (!Directory.Exists(DumpFilePath))
            {
                Directory.CreateDirectory(DumpFilePath);
            }
            using (FileStream dumpStream = new FileStream(CreateCrashFilePathName(time) + "dmp", FileMode.Create))
            {
                // The raw file handle stays valid only while dumpStream is open, so the native
                // call must stay inside the using block.
                Process currentProcess = Process.GetCurrentProcess();
                MiniDumpWriteDump(currentProcess.Handle, currentProcess.Id, dumpStream.SafeFileHandle.DangerousGetHandle(),
                    MINIDUMPTYPE.MiniDumpWithFullMemory, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            }
        }

        private static void FindGroups(NTAccount account, ref List<SecurityIdentifier> sids)
        {
            string[] accountParts = account.ToString().Split(new char[] { '\\' });
            try
            {
                using (WindowsIdentity identity = new WindowsIdentity(accountParts[1] + "@" + accountParts[0]))
                {
                    if (identity != null && identity.Groups != null)
                    {
                        foreach (SecurityIdentifier sid in identity.Groups)
                        {
                            sids.Add(sid);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Integer flags for the DumpType argument of MiniDumpWriteDump; they are powers of two and
        /// can be combined with OR. CreateMiniDump uses only MiniDumpWithFullMemory.
        /// </summary>
        public class MINIDUMPTYPE
        {
            public const int MiniDumpNormal = 0;
            public const int MiniDumpWithDataSegs = 1;
            public const int MiniDumpWithFullMemory = 2;
            public const int MiniDumpWithHandleData = 4;
            public const int MiniDumpFilterMemory = 8;
            public const int MiniDumpScanMemory = 16;
            public const int MiniDumpWithUnloadedModules = 32;
            public const int MiniDumpWithIndirectlyReferencedMemory = 64;
            public const int MiniDumpFilterModulePaths = 128;
            public const int MiniDumpWithProcessThreadData = 256;
            public const int MiniDumpWithPrivateReadWriteMemory = 512;
            public const int MiniDumpWithoutOptionalData = 1024;
            public const int MiniDumpWithFullMemoryInfo = 2048;
            public const int MiniDumpWithThreadInfo = 4096;
            public const int MiniDumpWithCodeSegs = 8192;
        }
    }
}
