using System;
using System.Runtime.InteropServices;

namespace CSMACAddress.NetworkInformation
{
    /// <summary>
    /// Ipv4, Ipv6 and si_family all start at offset 0, so si_family aliases the address family
    /// field; read it first: 2 selects Ipv4, 23 selects Ipv6.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct SOCKADDR_INET
    {
        // The SOCKADDR_IN4 structure is defined in SDK\v6.1\Include\winsock2.h
        [FieldOffset(0)]
        [MarshalAs(UnmanagedType.Struct)]
        internal SOCKADDR_IN Ipv4;

        // IPv6 is not currently implemented.
        // The SOCKADDR_IN6_LH structure is defined in SDK\v6.1\Include\ws2ipdef.h
        [FieldOffset(0)]
        [MarshalAs(UnmanagedType.Struct)]
        internal SOCKADDR_IN6 Ipv6;

        /// <summary>
        /// Possible values for the si_family field include the following.
        /// 
        /// Value          -  Meaning
        /// AF_INET           Use the Ipv4 field when reading or writing IP addresses.
        /// 2
        /// 
        /// AF_INET6          Use the Ipv6 field when reading or writing IP addresses. 
        /// 0x17 or 23     - NOTE AF_INET6 (RFC 2553 definition) is 24 but 
        /// IPV6 (RFC 2553 definition) is 23 so the value of AF_INET6 must effectively be 23.
        /// </summary>
        [FieldOffset(0)]
        internal UInt16 si_family;
    };
}
