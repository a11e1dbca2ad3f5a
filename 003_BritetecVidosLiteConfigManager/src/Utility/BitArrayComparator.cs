/*
 * Collects the values passed to successive Add calls bit by bit and records, for each position,
 * whether all of them agreed on 0 or 1 or whether they differed. GetMerged then lays the agreed
 * bits over a supplied value and keeps that value's own bits wherever the inputs were mixed or
 * never set. Numbers are split least significant bit first. A byte array maps byte 0 to positions
 * 0 to 7, byte 1 to positions 8 to 15, and so on. Positions past the length given to the
 * constructor are ignored by both sides.
 */
using System;
using System.Collections;

namespace Britetec.VidosLite.ConfigManager.Utility
{
	/// <summary>
	/// Compares numerical values for bit comparision and bit array creation.
	/// </summary>
	public class BitArrayComparator
	{
		/// <summary>
		/// Array of bit values.
		/// -2 == index overrun
		/// -1 == no value assigned
		///  0 == no bit
		///  1 == bit
		///  2 == candidate for mixed state
		/// </summary>
		private int[] m_bit;

		/// <summary>
		/// Constructs a new BitArrayComparator object with given length.
		/// </summary>
		/// <param name="length">Bitarray length.</param>
		public BitArrayComparator( int length )
		{
			// A negative length gives an empty array, so every later Add does nothing and GetBit
			// returns -2.
			if( length >= 0 ) m_bit = new int[length];
			else m_bit = new int[0];
			
			// Every position starts as unassigned, so the first value added sets it outright in
			// SetBit.
			for( int i = 0; i < m_bit.Length; i++ ) m_bit[i] = -1;
		}

		/// <summary>
		/// Dispatches on the exact runtime type, so a long, sbyte or boxed enum matches none of the
		/// tests and is ignored without error.
		/// </summary>
		public void Add( object oVal )
		{
			uint val;

			if( oVal == null ) return;

			val = 0;

			if( oVal.GetType() == typeof(bool) )
			{
				// A bool contributes only position 0.
				if( Convert.ToBoolean(oVal) ) val = 1;
				else val = 0;

				Add( val, 1 );
				return;
			}

			if( oVal.GetType() == typeof(byte) )
			{
				val = (byte)Convert.ToByte(oVal);
				Add( val, 8 );
				return;
			}
			
			if( oVal.GetType() == typeof(System.Int16) )
			{
				// The cast sign-extends a negative short, but only its low 16 bits are read
				// afterwards.
				val = (uint)Convert.ToInt16(oVal);
				Add( val, 16 );
				return;
			}

			if( oVal.GetType() == typeof(ushort) )
			{
				val = Convert.ToUInt16(oVal);
				Add( val, 16 );
				return;
			}

			if( oVal.GetType() == typeof(int) )
			{
				val = (uint)Convert.ToInt32(oVal);
				Add( val, 32 );
				return;
			}

			if( oVal.GetType() == typeof(uint) )
			{
				val = Convert.ToUInt32(oVal);
				Add( val, 32 );
				return;
			}

			if( oVal.GetType() == typeof(byte[]) )
			{
				byte[] bytes = (byte[])oVal; 
				if( bytes == null ) return;

				Add( bytes );
				return;
			}
		}

		/// <summary>
		/// Walks val from bit 0 upward with the single-bit mask cur. For val 5 and length 8 it
		/// passes 1,0,1,0,0,0,0,0 to SetBit for positions 0 to 7.
		/// </summary>
		private void Add( uint val, int valLength )
		{
			uint cur = 1;
			
			for( int i = 0; i < valLength; i++ )
			{
				if( i >= m_bit.Length ) break;

				if( ( val & cur ) == cur ) SetBit( i, 1 );
				else SetBit( i, 0 );

				cur <<= 1;
			}
		}

		private void Add( byte[] aVal )
		{
			if( aVal == null || aVal.Length == 0 ) return;

			uint cur	   = 1;			
			byte curByte   = 1;
			int  curBit    = 1;
			byte val	   = aVal[0];
			int valIndex   = 0;

			
			// i is the overall bit position. curBit counts 1 to 8 within the current byte, and
			// curByte is its mask, reset to 1 whenever the next byte is loaded.
			for( int i = 0; i < aVal.Length * 8; i++ )
			{
				if( i >= m_bit.Length ) break;

				if( ( val & curByte ) == curByte ) SetBit( i, 1 );
				else SetBit( i, 0 );

				curBit++;

				if( curBit > 8 )
				{
					curBit = 1;
					curByte = 1;
					cur = 1;

					valIndex++;

					if( valIndex >= aVal.Length ) break;

					val = aVal[valIndex];
				}
				else
				{				
					cur <<= 1;
					curByte = (byte)cur;
				}
			}
		}

		public int GetBit( int index )
		{
			// -2 marks a position outside the array, which keeps it distinct from the stored
			// states.
			if( m_bit == null || m_bit.Length == 0 || index < 0 || index >= m_bit.Length ) return -2;
			return m_bit[index];
		}

		/// <summary>
		/// Returns a value of the same type as oVal, or null for null or an unsupported type.
		/// </summary>
		public object GetMerged( object oVal )
		{
			uint val;

			if( oVal == null ) return null;

			val = 0;

			if( oVal.GetType() == typeof(bool) )
			{
				if( Convert.ToBoolean(oVal) ) val = 1;
				else val = 0;

				if( GetMerged( val, 1 ) == 1 ) return true;	
				else return false;
			}

			if( oVal.GetType() == typeof(byte) )
			{
				val = (byte)Convert.ToByte(oVal);
				return (byte)GetMerged( val, 8 );
			}
			
			if( oVal.GetType() == typeof(System.Int16) )
			{
				val = (uint)Convert.ToInt16(oVal);
				return (System.Int16)GetMerged( val, 16 );
			}

			if( oVal.GetType() == typeof(ushort) )
			{
				val = Convert.ToUInt16(oVal);
				return (ushort)GetMerged( val, 16 );
			}

			if( oVal.GetType() == typeof(int) )
			{
				val = (uint)Convert.ToInt32(oVal);
				return (int)GetMerged( val, 32 );
			}

			if( oVal.GetType() == typeof(uint) )
			{
				val = Convert.ToUInt32(oVal);
				return GetMerged( val, 32 );
			}

			if( oVal.GetType() == typeof(byte[]) )
			{
				byte[] bytes = (byte[])oVal; 
				if( bytes == null ) return null;

				return GetMerged( bytes );
			}

			return null;
		}

		/// <summary>
		/// Loads val into a BitArray, whose bit 0 is the int's least significant bit, overwrites
		/// only the positions holding 0 or 1, and reads the int back. Example: after Add((byte)5)
		/// and Add((byte)4), position 0 is mixed, position 2 is 1 and the other low positions are
		/// 0, so GetMerged((byte)1) keeps bit 0, sets bit 2 and returns 5.
		/// </summary>
		private uint GetMerged( uint val, int valLength )
		{
			int[] arr = new int[1];
			arr[0] = (System.Int32)val;

			BitArray bitArr = new BitArray( arr );

			for( int i = 0; i < valLength; i++ )
			{
				if( i >= m_bit.Length ) break;

				int flag = GetBit( i );

				if( flag == 0 ) bitArr.Set( i, false );
				else if( flag == 1 ) bitArr.Set( i, true );
			}
	
			Array resultArr = Array.CreateInstance( typeof( System.Int32 ), 1 );
			bitArr.CopyTo( resultArr, 0 );
			return (uint)((System.Int32)resultArr.GetValue(0));
		}

		/// <summary>
		/// The result has arr's length. Bits past the comparator's length keep arr's values,
		/// because the BitArray is built from arr before the overlay.
		/// </summary>
		private byte[] GetMerged( byte[] arr )
		{
			if( arr == null || arr.Length == 0 ) return null;

			byte[] retArr = new byte[arr.Length];

			BitArray bitArr = new BitArray( arr );

			for( int i = 0; i < ( arr.Length * 8 ); i ++ )
			{
				if( i >= m_bit.Length ) break;

				int flag = GetBit( i );

				if( flag == 0 ) bitArr.Set( i, false );
				else if( flag == 1 ) bitArr.Set( i, true );
			}

			bitArr.CopyTo( retArr, 0 );

			return retArr;
		}

		/// <summary>
		/// Sets bit <code>index</code> to <code>val</code> value. Set index to -1 to ignore bit.
		/// </summary>
		public void SetBit( int index, int val )
		{
			// disregard this index
			if( index < 0 || index >= m_bit.Length ) return;

			// An unassigned position takes the first value. A later value that differs turns it
			// into 2, and a position in state 2 is left unchanged by SetBit from then on.
			if( m_bit[index] == -1 ) m_bit[index] = val;
			else if( m_bit[index] == -2 ) return;
			else if( m_bit[index] == 2 ) return;
			else
			{
				if( m_bit[index] != val ) m_bit[index] = 2;
			}
		}
	}
}
