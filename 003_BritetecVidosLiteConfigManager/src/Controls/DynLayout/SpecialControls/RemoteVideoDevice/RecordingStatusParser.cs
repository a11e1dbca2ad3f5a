using System.IO;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.RemoteVideoDevice
{
	public class RecordingStatusParser
	{
		/// <summary>
		/// Shared static result: every call overwrites and returns the same struct, and invalid
		/// input returns the previous result unchanged.
		/// </summary>
		private static RecordingStatusStruct m_RecordingStatus;

		//0    unsigned int                 m_Camera;				    //0 is primary, 1 is secondary
		//4    unsigned int                 m_RecordingIndex;			//There are four recordings
		//8    enum RecordingStatus         m_Status;
		//12   enum RecordingErrorStatus    m_Error;

		//Recording Status
		//16    unsigned int                m_currentRecordingSpan. 
		//	   	uint32_t                        m_IP				    //iScsi IP Address
		//20	uint16_t                        m_TargetIndex;		    
		//22	uint16_t                        m_Lun;				    
		//24	uint16_t                        m_SpanIndex;		    //Required to hold values up to 65535
		//26    uint16_t                        m_Pad;                  //Need to align on 4 byte boundary
		//28    unsigned int                m_Reserved;
		//32    unsigned int                m_Datarate;

		//36    unsigned int                m_PacketAllocNoWait;    //Packets successfully allocated with no wait
		//40    unsigned int                m_PacketAllocWait;      //Packets successfully allocated with some wait
		//44    unsigned int                m_PacketAllocFailed;    //Pakets lost do to no buffers

		//48    unsigned int                m_RecentTimePeriod;     //RecordingTime between the two following measurements

		//Data arrival and loss

		//52    unsigned long long          m_PacketsRecorded;
		//60	unsigned long long          m_PacketsLost;
		//68

		public static RecordingStatusStruct RecordingStatusParse(byte[] byteArray)
		{
			if (byteArray == null) {
				return m_RecordingStatus;
			} 
			// Input shorter than 52 bytes is rejected, but the body reads 60 bytes, so an array of
			// 52 to 59 bytes still reaches the end of the stream during the reads.
			if ( byteArray.Length < 52 ) {
				return m_RecordingStatus;
			}

			MemoryStream stream = new MemoryStream(byteArray);
			BinaryReader br = new BinaryReader(stream);

			// These four fields are read as single bytes each, so offsets here differ from the
			// layout comment above; every later field is shifted accordingly.
			m_RecordingStatus.m_Camera =  br.ReadByte();
			m_RecordingStatus.m_RecordingIndex =  br.ReadByte();
			m_RecordingStatus.m_Status =  br.ReadByte();
			m_RecordingStatus.m_Error =  br.ReadByte();

			byte b0 = br.ReadByte();
			byte b1 = br.ReadByte();
			byte b2 = br.ReadByte();
			byte b3 = br.ReadByte();
			// Bytes are combined big-endian by hand because BinaryReader reads little-endian; e.g.
			// 0A 00 00 01 gives 0x0A000001.
			m_RecordingStatus.m_currentRecordingSpan.m_IP =  (uint)b0 << 24 | (uint)b1 << 16 | (uint)b2 << 8 | (uint)b3;

			m_RecordingStatus.m_currentRecordingSpan.m_TargetIndex =  br.ReadByte();
			m_RecordingStatus.m_currentRecordingSpan.m_Lun =  br.ReadByte();

			byte b5 = br.ReadByte();
			byte b6 = br.ReadByte();
			// Span index is two big-endian bytes; e.g. 01 02 gives 258.
			m_RecordingStatus.m_currentRecordingSpan.m_SpanIndex =  (ushort)((ushort)b5 << 8 | (ushort)b6);

			b0 = br.ReadByte();
			b1 = br.ReadByte();
			b2 = br.ReadByte();
			b3 = br.ReadByte();

			m_RecordingStatus.m_Reserved =  (uint)b0 << 24 | ((uint)b1 << 16) | ((uint)b2 << 8) | (uint)b3;

			b0 = br.ReadByte();
			b1 = br.ReadByte();
			b2 = br.ReadByte();
			b3 = br.ReadByte();
			m_RecordingStatus.m_Datarate =  (uint)b0 << 24 | ((uint)b1 << 16) | ((uint)b2 << 8) | (uint)b3;

			b0 = br.ReadByte();
			b1 = br.ReadByte();
			b2 = br.ReadByte();
			b3 = br.ReadByte();
			m_RecordingStatus.m_PacketAllocNoWait =  (uint)b0 << 24 | ((uint)b1 << 16) | ((uint)b2 << 8) | (uint)b3;

			b0 = br.ReadByte();
			b1 = br.ReadByte();
			b2 = br.ReadByte();
			b3 = br.ReadByte();
			m_RecordingStatus.m_PacketAllocWait =  (uint)b0 << 24 | ((uint)b1 << 16) | ((uint)b2 << 8) | (uint)b3;

			b0 = br.ReadByte();
			b1 = br.ReadByte();
			b2 = br.ReadByte();
			b3 = br.ReadByte();
			m_RecordingStatus.m_PacketAllocFailed =  (uint)b0 << 24 | ((uint)b1 << 16) | ((uint)b2 << 8) | (uint)b3;

			b0 = br.ReadByte();
			b1 = br.ReadByte();
			b2 = br.ReadByte();
			b3 = br.ReadByte();
			m_RecordingStatus.m_RecentTimePeriod =  (uint)b0 << 24 | ((uint)b1 << 16) | ((uint)b2 << 8) | (uint)b3;

			b0 = br.ReadByte();
			b1 = br.ReadByte();
			b2 = br.ReadByte();
			b3 = br.ReadByte();
			byte b4 = br.ReadByte();
			byte b5b = br.ReadByte();
			byte b6b = br.ReadByte();
			byte b7b = br.ReadByte();

			// 64-bit big-endian counter; each byte is cast to ulong before shifting so shifts
			// above 31 do not wrap.
			m_RecordingStatus.m_PacketsRecorded =   (ulong)b0 << 56 | ((ulong)b1 << 48) | ((ulong)b2 << 40) | ((ulong)b3 << 32) |
			((ulong)b4 << 24) | ((ulong)b5b << 16) | ((ulong)b6b << 8) | (ulong)b7b;

			b0 = br.ReadByte();
			b1 = br.ReadByte();
			b2 = br.ReadByte();
			b3 = br.ReadByte();
			b4 = br.ReadByte();
			b5b = br.ReadByte();
			b6b = br.ReadByte();
			b7b = br.ReadByte();
			m_RecordingStatus.m_PacketsLost = (ulong)b0 << 56 | ((ulong)b1 << 48) | ((ulong)b2 << 40) | ((ulong)b3 << 32) |
			((ulong)b4 << 24) | (ulong)((ulong)b5b << 16) | ((ulong)b6b << 8) | (ulong)b7b;

			return m_RecordingStatus;
		}
	}
}
