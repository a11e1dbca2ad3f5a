using System.Drawing;
using System.Runtime.InteropServices;

namespace Microsoft.Win32;

/// <summary>
/// Win32 RECT. A class, so that a null reference passes a NULL pointer to the API.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public class RECT
{
    public int left;
    public int top;
    public int right;
    public int bottom;

    public RECT(int left, int top, int right, int bottom)
    {
        this.left = left;
        this.top = top;
        this.right = right;
        this.bottom = bottom;
    }

    public RECT(Rectangle rectangle)
        : this(rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom)
    {
    }
}
