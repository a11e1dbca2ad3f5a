using System;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CSMACAddress.NetworkInformation
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct MIB_IPNET_ROW2_Flags_Struct
    {
        internal uint value;                                // This holds all flags. We use this with the below properties.

        internal uint IsRouter
        {
            // Returns 0 or 1.
            get { return this.value & 0x01; }               // Checks LSB of value to see if this bit is set 
            set { this.value |= value; }
        }

        internal uint IsUnreachable
        {
            // Returns 0 or 1.
            get { return ((this.value & 0x02) >> 1); }      // Check the second bit of the value to see if it is set
            set { this.value = (value << 1) | this.value; }
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct MIB_IPNET_TABLE2
    {
        [MarshalAs(UnmanagedType.U4)]
        internal uint NumEntries;

        /// <summary>
        /// Returns null on any failure and an empty array when NumEntries is 0. The pointer must
        /// address a native table whose rows match MIB_IPNET_ROW2's layout.
        /// </summary>
        public static MIB_IPNET_ROW2[] GetTable(IntPtr pMIB_IPNET_TABLE2)
        {
            MIB_IPNET_ROW2[] _arp_Table = null;

            try
            {
                MIB_IPNET_TABLE2 pIpNetTable = (MIB_IPNET_TABLE2)Marshal.PtrToStructure(pMIB_IPNET_TABLE2, typeof(MIB_IPNET_TABLE2));

                _arp_Table = new MIB_IPNET_ROW2[pIpNetTable.NumEntries]; // Create a managed array of ARP entries.

                var currentRowPtr = pMIB_IPNET_TABLE2 + 8;                 // Firt row comes 8 bytes after the num entries

                // Now iterate over the pointers and Marshal the data it is pointing to into our managed array of structures
                for (int i = 0; i < pIpNetTable.NumEntries; i++)
                {
                    _arp_Table[i] = (MIB_IPNET_ROW2)Marshal.PtrToStructure(currentRowPtr, typeof(MIB_IPNET_ROW2));
                    // Each step advances by the managed size of a row, so that size must equal the
                    // native row size or later rows are misread.
                    currentRowPtr = IntPtr.Add(currentRowPtr, Marshal.SizeOf(_arp_Table[i]));
                }

                return _arp_Table;
            }
            catch
            {
                return null;
            }
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct NET_LUID_Info
    {
        internal ulong value;
        /// <summary>
        /// For example, a value of 0x0006000001000005 gives IfType 6, NetLuidIndex 1 and Reserved
        /// 5.
        /// </summary>
        public ulong Reserved           /* The reserved(least significant) portion of the LUID. */
        {
            get { return this.value & 0xFFFFFF; }                           // Checks the least significnat 24 bits of value.
            set { this.value |= value; }
        }

        internal ulong NetLuidIndex     /* The Interface Index(middle portion) of the LUID */
        {
            get { return (this.value & 0x0000FFFFFF000000) >> 24; }         // Checks the middle 24 bits of value
            set { this.value = (value << 24) | this.value; }
        }

        internal ulong IfType           /* The Interface Type(most significant) of the LUID */
        {
            get { return (this.value & 0xFFFF000000000000) >> 48; }    // Checks the most significnat 16 bits of value
            set { this.value = (value << 48) | this.value; }
        }
    }
}
