/*
 * Explicit layout puts both fields at offset zero, so LastReachable and LastUnreachable are two
 * names for one 32-bit value.
 */
using System;
using System.Runtime.InteropServices;

namespace CSMACAddress.NetworkInformation
{
    [StructLayout(LayoutKind.Explicit)]
    internal struct MIB_IPNET_ROW2_ReachabilityTime
    {
        [FieldOffset(0)]
        internal UInt32 LastReachable;
        [FieldOffset(0)]
        internal UInt32 LastUnreachable;
    }
}
