/*
 * Parses a byte buffer into fixed 16-byte records for one partition and hands back single fields
 * by record index. Each record holds four unsigned 32-bit values, read by ConvertArray at offsets
 * 0, 4, 8 and 12: start time, stop time, alarm events and recording id. Set fills the record array
 * once, and the four getters only read from it.
 */
#undef DEBUG

using System;
using Britetec.VidosLite.ConfigManager.Utility;
	
namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	public class HDPartitionFileInfo
	{
		private int m_partitionID	= 0;

		public int PartitionID 
		{
			get { return m_partitionID; }
			set { m_partitionID = value; }
		}
 
		private int m_count			= 0;	
		private HDPartitionFileInfoValue[] m_fileInfo = null;

		public int Count
		{
			get { return m_count; }
		}

		public HDPartitionFileInfo() {}

		public HDPartitionFileInfo(int partition, byte[] arr)
		{
			m_partitionID = partition;
			Set(arr);
		}

		public void Set(byte[] arr)
		{
			// Null or empty input returns at once, so Count and any records from an earlier Set
			// stay as they were.
			if (arr==null || arr.Length==0)
				return;

			// For example, 48 bytes give 3 records, while 50 bytes give 3 as well, fail the check
			// below and end with Count 0.
			m_count = arr.Length / 16;

			// A length that is not a multiple of 16 leaves no records.
			if (m_count*16 != arr.Length)
			{
				// m_fileInfo is not cleared here, but each getter tests against m_count, so an
				// earlier array can no longer be reached.
				m_count = 0;
				return;
			}

			m_fileInfo = new HDPartitionFileInfoValue[m_count];

			int ix = 0;

			UInt32 startTimeSec;
			UInt32 stopTimeSec;
			UInt32 alarmEvents;
			UInt32 recordingId;

			for (int i=0;i<m_count;i++)
			{
				// Record i starts at byte i*16, and its fields follow at +4, +8 and +12.
				startTimeSec = ConvertArray.ToUInt32(arr, ix*16);
				stopTimeSec = ConvertArray.ToUInt32(arr, ix*16 + 4);
				alarmEvents = ConvertArray.ToUInt32(arr, ix*16 + 8);
				recordingId = ConvertArray.ToUInt32(arr, ix*16 + 12);
				m_fileInfo[ix] = new HDPartitionFileInfoValue(startTimeSec,stopTimeSec, alarmEvents, recordingId);
				ix++;
			}
		}

		public UInt32 GetStartTimeSec(int index)
		{
			// Out-of-range indexes return 0, which cannot be told apart from a stored 0.
			if (index < 0 || index>= m_count)
				return 0;
			else
				return m_fileInfo[index].StartTimeSec;
		}

		public UInt32 GetStopTimeSec(int index)
		{
			if (index < 0 || index>= m_count)
				return 0;
			else
				return m_fileInfo[index].StopTimeSec;
		}

		public UInt32 GetAlarmEvents(int index)
		{
			if (index < 0 || index>= m_count)
				return 0;
			else
				return m_fileInfo[index].AlarmEvents;
		}

		public UInt32 GetRecordingId(int index)
		{
			if (index < 0 || index>= m_count)
				return 0;
			else
				return m_fileInfo[index].RecordingId;
		}
	}

	/// <summary>
	/// Holds the four values of one 16-byte record.
	/// </summary>
	public class  HDPartitionFileInfoValue
	{
		public uint StartTimeSec;
		public uint StopTimeSec;
		public uint AlarmEvents;
		public uint RecordingId;

		public HDPartitionFileInfoValue(
			UInt32 _startTimeSec,
			UInt32 _stopTimeSec,
			UInt32 _alarmEvents,
			UInt32 _recordingId) 
		{
			StartTimeSec = _startTimeSec;
			StopTimeSec = _stopTimeSec;
			AlarmEvents = _alarmEvents;
			RecordingId = _recordingId;
		}
	}
}
