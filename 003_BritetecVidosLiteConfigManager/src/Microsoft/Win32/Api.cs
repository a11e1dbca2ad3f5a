using System;
using System.Runtime.InteropServices;

namespace Microsoft.Win32;

/// <summary>
/// User32 calls of the timeline controls.
/// </summary>
public static class Api
{
    [DllImport("user32.dll")]
    public static extern int ScrollWindowEx(IntPtr hWnd, int dx, int dy, RECT prcScroll, RECT prcClip, IntPtr hrgnUpdate, RECT prcUpdate, ScrollFlags flags);

    [DllImport("user32.dll")]
    public static extern int ScrollWindowEx(IntPtr hWnd, int dx, int dy, RECT prcScroll, RECT prcClip, int hrgnUpdate, RECT prcUpdate, int flags);
}
