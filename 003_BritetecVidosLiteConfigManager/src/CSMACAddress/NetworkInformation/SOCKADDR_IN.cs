using System;
using System.Runtime.InteropServices;

namespace CSMACAddress.NetworkInformation
{
    /// <summary>
    /// IPv4 socket address (16 bytes). Address holds the four address bytes in network order, as
    /// IPAddress(long) takes them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct SOCKADDR_IN
    {
        internal UInt16 sin_family;
        internal UInt16 sin_port;
        internal UInt32 Address;
        internal UInt64 sin_zero;
    }

    /// <summary>
    /// IPv6 socket address (28 bytes). The address bytes are a fixed buffer, as SOCKADDR_INET
    /// overlays this struct on SOCKADDR_IN and an overlaid array reference would not load.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct SOCKADDR_IN6
    {
        internal UInt16 sin6_family;
        internal UInt16 sin6_port;
        internal UInt32 sin6_flowinfo;
        internal fixed byte sin6_addr[16];
        internal UInt32 sin6_scope_id;

        internal byte[] Address
        {
            get
            {
                byte[] address = new byte[16];
                fixed (byte* p = sin6_addr)
                {
                    Marshal.Copy((IntPtr)p, address, 0, 16);
                }
                return address;
            }
        }
    }
}
