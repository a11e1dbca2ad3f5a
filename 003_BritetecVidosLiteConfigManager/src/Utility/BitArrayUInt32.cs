namespace Britetec.VidosLite.ConfigManager.Utility
{
	/// <summary>
	/// This class facilities operations on a bit euqivalent array of an unsigned int.
	/// </summary>
    public class BitArrayUInt32
	{
		#region Members

		private uint m_value;

		#endregion


		#region Properties

		public uint Value
		{
			get
			{ return m_value; }
			set
			{ m_value = value; }
		}

		#endregion


		#region Methods

		/// <summary>
		/// A uint index above int.MaxValue becomes negative on conversion and is then ignored.
		/// </summary>
		public void Set(uint index, bool val)
		{ Set((int)index, val); }
		/// <summary>
		/// Set the parametrised bit with the parametrised value.
		/// </summary>
		/// <param name="index">The index of the array(0-->31).</param>
		/// <param name="val">The value.</param>
		public void Set(int index, bool val)
		{
			// Indexes outside 0 to 31 are ignored silently.
			if( (index < 0)||(index > 31) )
				return;
			uint tmp = val ? (uint)1: (uint)0;
			uint tmp1= (uint)1 << index;
 
			if( val )
				m_value |= tmp1;
			else
				m_value &= ~tmp1;
		}//set

		public bool Get(int index)
		{ 
			uint val = (uint)1;
            // C# masks a uint shift count to its low five bits, so index 33 reads bit 1 here,
            // unlike Set, which ignores it.
            return ( (m_value & (val << index))!=(uint)0 );
		}//get

		public bool Get(uint index)
		{ return Get((int)index); }

		public BitArrayUInt32()
		{ }

		public BitArrayUInt32(uint value)
		{ m_value = value; }

		#endregion
	}
}
