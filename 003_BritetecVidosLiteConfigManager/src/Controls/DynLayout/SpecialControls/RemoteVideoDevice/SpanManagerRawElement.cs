using System;
using System.IO;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.RemoteVideoDevice
{
	/// <summary>
	/// One 16-byte span manager entry as sent by the device; IP fields are big-endian.
	/// </summary>
	public class SpanManagerRawElement
	{
		public uint SpanManangerIPaddress;
		public uint StorageIPaddress;
		public ushort TargetIndex;
		public ushort Lun;
		public byte[] Reserved = new byte[2];
		public byte[] Priority = new byte[2];
		public byte[] Flags = new byte[2];
	}

	class SpanManagerParser
	{
		private int m_size;

		public int Size {
			get {
				return m_size;
			}
		}

		/// <summary>
		/// Fixed at 8 entries; more than 8 entries in the input (over 128 bytes) would overrun this
		/// array.
		/// </summary>
		public SpanManagerRawElement[] SpanManagers = new SpanManagerRawElement[8];

		//m_SpanManagerList
		//8 SpanManagers can be configured
		//4 addr   unsigned int		m_SpanManagerIPaddress;
		//4	addr   unsigned int		m_StorageIPaddress;
		//2 index  uint16_t			m_TargetIndex;
		//2 index  uint16_t			m_Lun;
		//2 res	   uint8_t       m_Reserved[2];
		//2 priority uint8_t           m_Priority[2];
		//2 flags  uint8_t			m_Flags[2];

		//16
		public SpanManagerParser(byte[] byteArray)
		{
			if (byteArray == null) {
				return;
			}
			//Size has to be padded to an even 16 bytes (in the event there is a single entry)
			if (byteArray.Length >= 16 && byteArray.Length % 16 == 0) {
				MemoryStream stream = new MemoryStream(byteArray);
				BinaryReader br = new BinaryReader(stream);

				m_size = byteArray.Length / 16;
				for (int i = 0; i < byteArray.Length / 16; i++) {
					SpanManagerRawElement smre = new SpanManagerRawElement();
					smre.SpanManangerIPaddress = (uint)br.ReadByte() << 24 | ((uint)br.ReadByte() << 16) | ((uint)br.ReadByte() << 8) | (uint)br.ReadByte();
					smre.StorageIPaddress = (uint)br.ReadByte() << 24 | ((uint)br.ReadByte() << 16) | ((uint)br.ReadByte() << 8) | (uint)br.ReadByte();
					// Target index and LUN are read as one byte each, so each entry still consumes
					// 16 bytes in total.
					smre.TargetIndex = (ushort)br.ReadByte();
					smre.Lun = (ushort)br.ReadByte();
					smre.Reserved[0] = br.ReadByte();
					smre.Reserved[1] = br.ReadByte();
					smre.Priority[0] = br.ReadByte();
					smre.Priority[1] = br.ReadByte();
					smre.Flags[0] = br.ReadByte();
					smre.Flags[1] = br.ReadByte();
					SpanManagers[i] = smre;
				}
			}
		}
	}
}
