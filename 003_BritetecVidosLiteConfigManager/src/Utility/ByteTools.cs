using System;

namespace Britetec.VidosLite.ConfigManager.Utility
{
	/// <summary>
	/// Used to aid in quick and dirty operations on bytes and int.
	/// </summary>
	public class ByteTools
	{
		#region Data Members

		#endregion

		#region Properties
		#endregion
		
		#region Constructors etc

		#endregion

		#region Methods
		
        /// <summary>
        /// Checks, if a bit in a byte is set.
        /// </summary>
        /// <param name="bit">Number of bit.</param>
        /// <param name="val">Byte value.</param>
        /// <returns>True, if bit is set, else false.</returns>
        public static bool BitSet( int bit, byte val )
        {
            // return false for invalid index
            if( bit < 0 || bit >= 8 ) return false;

            // Widening to uint lets the mask be tested without a sign issue.
            uint uVal = val;
            uint uMask = 1;
            uMask <<= bit;

            return ( uVal & uMask ) == uMask;
        }

        /// <summary>
        /// Checks, if a bit in an int is set.
        /// </summary>
        /// <param name="bit">Number of bit.</param>
        /// <param name="val">Byte value.</param>
        /// <returns>True, if bit is set, else false.</returns>
        public static bool BitSet( int bit, int val )
        {
            // return false for invalid index
            if( bit < 0 || bit >= 32 ) return false;

            // The cast keeps the bit pattern, so bit 31 of a negative int reads as set.
            uint uVal = (uint)val;
            uint uMask = 1;
            uMask <<= bit;

            return ( uVal & uMask ) == uMask;
        }

        /// <summary>
        /// Turns a bit in a byte off or on.
        /// </summary>
        /// <param name="bit">Number of bit.</param>
        /// <param name="on">True to turn bit on, false to turn it off.</param>
        /// <param name="val">Reference to byte to change.</param>
        public static void SetBit( int bit, bool on, ref byte val )
        {
            // The bit is not range checked; C# masks an int shift count to five bits, so 1<<8 sets
            // nothing in a byte, and bit 33 acts as bit 1 of an int.
            if( on ) val = (byte)( val | ( 1 << bit ) );
            else val = (byte)( val & ~( 1 << bit ) );
        }

        /// <summary>
        /// Sets a bit in an int on or off.
        /// </summary>
        /// <param name="bit">Number of bit.</param>
        /// <param name="on">True to turn bit on, false to turn it off.</param>
        /// <param name="val">Reference to int to change.</param>
        public static void SetBit( int bit, bool on, ref int val )
        {
            // Bit 31 works and gives a negative int; larger counts wrap modulo 32.
            if( on ) val = val | ( 1 << bit );
            else val = val & ~( 1 << bit );
        }

		#endregion
    }
}
