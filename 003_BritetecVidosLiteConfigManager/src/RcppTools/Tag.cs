/*
 * Wraps one tag held in a byte buffer: its ID, the whole segment, and a view of the value after a
 * 4-byte header, which GetValue parses on each call with the given delegate.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	public class Tag
	{
		#region Public Fields

		public Func<object> GetValue;
		public ushort TagID;
		public BinUtil.ToArrayDelegate ToStream;

		#endregion Public Fields

		#region Internal Fields

		internal ArraySegment<byte> CompleateTag;

		internal const int HeaderSize = 4;

		internal ArraySegment<byte> ValueOnly;

		#endregion Internal Fields

		#region Public Constructors

		public Tag(ushort id, ArraySegment<byte> seg, BinUtil.ParseDelegate getValue, BinUtil.ToArrayDelegate toStream)
		{
			TagID = id;
			CompleateTag = seg;
			// seg.Count must be at least HeaderSize, or the ArraySegment constructor throws.
			ValueOnly = new ArraySegment<byte>(seg.Array, seg.Offset + HeaderSize, seg.Count - HeaderSize);
			GetValue = () => {
				return getValue(ValueOnly);
			};
			ToStream = toStream;
		}

		#endregion Public Constructors
	}
}
