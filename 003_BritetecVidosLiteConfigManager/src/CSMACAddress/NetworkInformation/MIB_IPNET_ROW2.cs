using System;
using System.Runtime.InteropServices;

namespace CSMACAddress.NetworkInformation
{
    /// <summary>
    /// One row of the neighbor (ARP) table as GetIpNetTable2 returns it; the managed size must be
    /// the native 88 bytes, since MIB_IPNET_TABLE2.GetTable steps through the rows by it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct MIB_IPNET_ROW2
    {
        internal SOCKADDR_INET Address;
        internal UInt32 InterfaceIndex;
        internal NET_LUID InterfaceLuid;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        internal byte[] PhysicalAddress;
        internal UInt32 PhysicalAddressLength;
        internal NL_NEIGHBOR_STATE State;
        internal MIB_IPNET_ROW2_Flags_Union Flags;
        internal MIB_IPNET_ROW2_ReachabilityTime ReachabilityTime;
    }
}
