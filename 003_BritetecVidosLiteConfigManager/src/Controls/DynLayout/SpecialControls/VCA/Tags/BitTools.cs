/*
 * Reads and writes single bits and small bit fields inside a byte array, addressed by a byte index
 * and a bit offset where bit 0 is the least significant bit. Each call touches exactly one byte,
 * so a field cannot span two bytes.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA.Tags
{
    public class BitTools
    {
        public static bool GetBit(byte[] array, int nbyte, int mbit)
        {
            return Convert.ToBoolean((array[nbyte] >> mbit) & 1);
        }

        public static void SetBit(byte[] array, int nbyte, int mbit, bool value)
        {
            byte x = (byte)(1 << mbit);
            if (value)
            {
                array[nbyte] |= x;
            }
            else
            {
                // Clearing ANDs the byte with the inverted mask; for bit 2 that is 0xFB, and the
                // other seven bits keep their values.
                array[nbyte] &= (byte)(~x & 0xFF);
            }
        }

        public static byte GetBits(byte[] array, int nbyte, int mbit, int size)
        {
            byte mask = 1;
            // The loop builds size low one-bits; size 3 gives 0b111. A size of 0 or less still
            // gives a one-bit mask.
            for (int i = 1; i < size; ++i)
            {
                mask <<= 1;
                mask |= 1;
            }
            return (byte)((array[nbyte] >> mbit) & mask);
        }

        public static void SetBits(byte[] array, int nbyte, int mbit, int size, byte value)
        {
            byte mask = 1;
            for (int i = 1; i < size; ++i)
            {
                mask <<= 1;
                mask |= 1;
            }
            mask <<= mbit;
            array[nbyte] &= (byte)(~mask & 0xFF);
            // value is not shifted by mbit, so only those of its bits that already sit inside the
            // shifted field are kept.
            array[nbyte] |= (byte)(mask & value);
        }
    }
}
