/*
 * Decodes a flat byte buffer of fixed 24-byte records into ActiveConnection objects, one per
 * record, which the list exposes through ActiveConnections. The constructor walks the buffer by
 * offset. For each record it builds a dotted IP string from the first four bytes, reads the coder
 * and line numbers, turns a coding bit field into a label through GetCoding, reads the session ID
 * and appends a port when one is set. ActiveConnection only carries these values, and only the
 * constructor fills the list.
 */
using System;
using System.Collections;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	/// <summary>
	/// Liste der aktuellen Verbindungen.
	/// </summary>
	public class ActiveConnectionList
	{
		#region Query

		public ArrayList ActiveConnections
		{
			get { return m_activeConnections; }
		}

		#endregion

		#region Member

		private ArrayList m_activeConnections = new ArrayList();

		#endregion

		#region Konstruktor

		/// <summary>
		/// Konstruktor
		/// </summary>
		public ActiveConnectionList(byte[] arr)
		{
			// A null or empty buffer leaves the list empty instead of throwing.
			if (arr == null || arr.Length == 0)
			{
				return;
			}

			int count = arr.Length / 24; // 24 Byte fï¿½r 1 Array-Element!
			// Example: 48 bytes give two records, but 50 bytes fail this check, so the whole
			// buffer is dropped and the list stays empty.
			if (count * 24 != arr.Length) // 24*count muss gleich LenGetAllSDMAddresses sein! Sonst Fehler
			{
				return;
			}

			int offset = 0; // Index im Byte-Array
			for (int i = 0; i < count; i++)
			{
				#region IP

				string ip = arr[offset].ToString();
				ip += "." + arr[offset + 1].ToString();
				ip += "." + arr[offset + 2].ToString();
				ip += "." + arr[offset + 3].ToString();

				#endregion

				ushort coder = arr[offset + 4];
				ushort line = arr[offset + 5];
				string coding = GetCoding(Utility.ConvertArray.ToUInt16(arr, offset + 6));
				uint sessionID = Utility.ConvertArray.ToUInt32(arr, offset + 8);

				// The port is stored high byte first in bytes 14 and 15. For example, 0x1F and
				// 0x90 give 31*256+144 = 8080, which is appended as ":8080"; zero adds no port
				// suffix.
				int port = arr[offset + 14] * 256 + arr[offset + 15];
				if (port != 0)
				{
					ip += ":" + Convert.ToString(port);
				}

				m_activeConnections.Add(new ActiveConnection(ip, coder, line, coding, sessionID));

				offset += 24;
			}
		}

		/// <summary>
		/// Returns the label of the first set bit, checking bits in the order 0, 1, 2, 8, 9, 10,
		/// 11. A value with bits 1 and 8 set therefore yields "MPEG2 PRG", and a value with none of
		/// these bits set yields an empty string.
		/// </summary>
		private string GetCoding(uint val)
		{
			Utility.BitArrayUInt32 ba = new Utility.BitArrayUInt32(val);

			if (ba.Get(0))
			{
				return "MPEG2 VES";
			}
			else if (ba.Get(1))
			{
				return "MPEG2 PRG";
			}
			else if (ba.Get(2))
			{
				return "MPEG4";
			}
			else if (ba.Get(8))
			{
				return "H.264";
			}
			else if (ba.Get(9))
			{
				return "JPEG";
			}
			else if (ba.Get(10))
			{
				return "Transcoder";
			}
			else if (ba.Get(11))
			{
				return "H.265";
			}
			return "";
		}

		#endregion
	}

	/// <summary>
	/// Aktive Verbindungen vom Typ ConnectionType.Streaming.
	/// </summary>
	public class ActiveConnection
	{
		#region Member

		private string m_ipAddress = "";
		private ushort m_coder;
		private ushort m_line;
		private string m_coding = "";
		private uint m_sessionID;

		#endregion

		#region Query

		public string IpAddress
		{
			get { return m_ipAddress; }
			set { m_ipAddress = value; }
		}

		public ushort Coder
		{
			get { return m_coder; }
			set { m_coder = value; }
		}

		public ushort Line
		{
			get { return m_line; }
			set { m_line = value; }
		}

		public string Coding
		{
			get { return m_coding; }
		}

		public uint SessionID
		{
			get { return m_sessionID; }
			set { m_sessionID = value; }
		}

		#endregion

		#region Konstruktor

		public ActiveConnection()
		{ }

		/// <summary>
		/// Coding has no setter, so within this class only this constructor assigns it.
		/// </summary>
		public ActiveConnection(string ipAddress, ushort coder, ushort line, string coding, uint sessionID)
		{
			m_ipAddress = ipAddress;
			m_coder = coder;
			m_line = line;
			m_coding = coding;
			m_sessionID = sessionID;
		}

		#endregion
	}
}
