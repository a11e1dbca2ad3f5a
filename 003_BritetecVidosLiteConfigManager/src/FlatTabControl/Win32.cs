/*
 * Declares user32 functions, called through P/Invoke, for window device contexts, window and
 * client rectangles, invalidation, visibility and class names.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace FlatTabControl
{
    /// <summary>
    /// User32 calls of the flat tab control. The rectangles are passed as
    /// System.Drawing.Rectangle, whose four ints line up with the Win32 RECT.
    /// </summary>
    public static class Win32
    {
        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        /// <summary>
        /// RECT holds left, top, right and bottom, so the Rectangle filled here has right and
        /// bottom in its Width and Height fields.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetClientRect(IntPtr hWnd, ref Rectangle lpRect);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, ref Rectangle lpRect);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, int uCmd);

        [DllImport("user32.dll")]
        public static extern bool InvalidateRect(IntPtr hWnd, ref Rectangle lpRect, bool bErase);

        [DllImport("user32.dll")]
        public static extern bool ValidateRect(IntPtr hWnd, ref Rectangle lpRect);

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetClassName(IntPtr hWnd, char[] lpClassName, int nMaxCount);
    }
}
