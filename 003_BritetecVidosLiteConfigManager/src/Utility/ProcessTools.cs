/*
 * Finds a running process by executable name and main window title, and brings its main window to
 * the foreground through user32 calls, restoring it first when it is minimized.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class ProcessTools
    {
        #region Win32 API Import
        [DllImport("user32")]
        private static extern int SetForegroundWindow(IntPtr hwnd); // derzeitigen Vordergrundeingang festlegen

        [DllImport("user32")]
        private static extern int IsIconic(IntPtr hwnd); // ermitteln ob Icon ist

        [DllImport("user32")]
        private static extern int OpenIcon(IntPtr hwnd); // wiederherstellen ist icon

        [DllImport("user32")]
        private static extern int ShowWindow(IntPtr hwnd, int mode);
        #endregion

        /// <summary>
        /// Returns the first process in enumeration order whose main window title starts with
        /// titlePrefix, using culture-sensitive StartsWith. Windowless processes have an empty
        /// title and so match only an empty prefix, which matches every process.
        /// </summary>
        public static Process GetProcess(String name, string titlePrefix)
        {
            Process[] processes = Process.GetProcessesByName(name); // instanz finden
            if (processes == null) return null;
            foreach (var process in processes)
            {
                if (process.MainWindowTitle.StartsWith(titlePrefix))
                    return process;
            }
            return null;

        }

        public static void ShowWindow(Process process)
        {

            try
            {
                // A zero handle means no main window is known, so nothing happens; any exception,
                // such as one from a process that has exited, is swallowed.
                if (process.MainWindowHandle != IntPtr.Zero)
                {
                    if (IsIconic(process.MainWindowHandle) != 0) // win 32API funktion prüfung ob minimiert
                        ShowWindow(process.MainWindowHandle, 9); // wenn minimiert dan wiederherstellen
                    SetForegroundWindow(process.MainWindowHandle);
                }
            }
            catch { }
        }
    }
}
