using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Britetec.VidosLite.ConfigManager
{
    internal static class WindowHelper
    {
        private const int SW_RESTORE = 9;

        [DllImport("user32", EntryPoint = "SetForegroundWindow")]
        private static extern int SetForegroundWindow(IntPtr hwnd);

        [DllImport("user32", EntryPoint = "IsIconic")]
        private static extern int IsIconic(IntPtr hwnd);

        [DllImport("user32", EntryPoint = "ShowWindow")]
        private static extern int ShowWindow(IntPtr hwnd, int mode);

        /// <summary>
        /// Brings the window of the other running copy of this program to the front, restoring it
        /// when minimized. Where the window calls are missing nothing happens.
        /// </summary>
        public static void BringToFront()
        {
            Process current = Process.GetCurrentProcess();
            foreach (Process process in Process.GetProcessesByName(current.ProcessName))
            {
                if (process.Id == current.Id || process.MainWindowHandle == IntPtr.Zero)
                    continue;
                try
                {
                    if (IsIconic(process.MainWindowHandle) != 0)
                        ShowWindow(process.MainWindowHandle, SW_RESTORE);
                    SetForegroundWindow(process.MainWindowHandle);
                }
                catch (Exception)
                {
                }
                return;
            }
        }
    }
}
