/*
 * Holds Win32 ScrollWindowEx flag bits, each distinct, so callers combine them with OR.
 */
namespace Microsoft.Win32;

public enum ScrollFlags
{
    SW_SCROLLCHILDREN = 0x1,
    SW_INVALIDATE = 0x2,
    SW_ERASE = 0x4,
    SW_SMOOTHSCROLL = 0x10
}
