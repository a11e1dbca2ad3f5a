using System;
using System.Runtime.InteropServices;

namespace CSMACAddress.NetworkInformation
{
    [StructLayout(LayoutKind.Explicit)]
    internal struct MIB_IPNET_ROW2_Flags_Union
    {
        /// <summary>
        /// Struct and Flags overlap at offset 0; for example, Flags 0x0C sets permanent (0x08) and
        /// router (0x04), and Struct sees the same bits.
        /// </summary>
        [FieldOffset(0)]
        internal MIB_IPNET_ROW2_Flags_Struct Struct;

        /// <summary>
        /// MSB (Bit 7/Value 0x80) = unused,
        /// Bit 6/Value 0x40 = unknown (16.08),
        /// Bit 5/Value 0x20 = unreachable (16.08),
        /// Bit 4/Value 0x10 = reachable (16.08),
        /// Bit 3/Value 0x08 = permanent,
        /// Bit 2/Value 0x04 = router,
        /// Bit 1/Value 0x02 = unused,
        /// LSB (Bit 0/Value 0x01) = unused
        /// </summary>
        [FieldOffset(0)]
        internal Byte Flags;
    }
}
