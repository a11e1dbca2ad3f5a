/*
 * Overlays a 64-bit Value and an Info view at offset zero, so writing either changes the other.
 */
using System;
using System.Runtime.InteropServices;

namespace CSMACAddress.NetworkInformation
{
    [StructLayout(LayoutKind.Explicit)]
    internal struct NET_LUID
    {
        [FieldOffset(0)]
        internal UInt64 Value;
        [FieldOffset(0)]
        internal NET_LUID_Info Info;
    }
}
