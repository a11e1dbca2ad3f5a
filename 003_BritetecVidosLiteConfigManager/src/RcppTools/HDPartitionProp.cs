/*
 * Converts between a 128-byte partition property record and typed properties. The layout is:
 * number at 0, a 64-byte name at 4, size at 68, free at 72, type codes at 76 to 78, preset at 79,
 * alarm tracks at 80, track size at 84, input channel at 88, encoder at 92 and reserved bytes from
 * 93 to 127. Set decodes the type bytes through the Parse methods, and Get writes every field back
 * at the same offsets.
 */
using System;
using System.Text;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	public class HDPartitionProp
	{
		private UInt32 m_number;
		public UInt32 Number
		{ 
			get { return m_number; }
			set { m_number = value; }
		}

		private string	m_name		= "";
		public string Name
		{ 
			get { return m_name; }
			set { m_name = value; }
		}

		private UInt32 m_size;
		public UInt32 Size
		{ 
			get { return m_size; }
			set { m_size = value; }
		}

		private UInt32 m_free;
		public UInt32 Free
		{ 
			get { return m_free; }
			set { m_free = value; }
		}

		private HDPartitionPropVideoType m_videoType;
		public HDPartitionPropVideoType VideoType
		{
			get { return m_videoType; }
			set { m_videoType = value; }
		}

		private HDPartitionPropAudioType m_audioType;
		public HDPartitionPropAudioType AudioType
		{
			get { return m_audioType; }
			set { m_audioType = value; }
		}

		private HDPartitionPropStorageType m_storageType;
		public HDPartitionPropStorageType StorageType
		{
			get { return m_storageType; }
			set { m_storageType = value; }
		}

		private byte m_videoPreset;
		public byte VideoPreset
		{
			get { return m_videoPreset; }
			set { m_videoPreset = value; }
		}

		private UInt32 m_alarmTracks;
		public UInt32 AlarmTracks
		{
			get { return m_alarmTracks; }
			set { m_alarmTracks = value; }
		}

		private UInt32 m_alarmTrackSizeMb;
		public UInt32 AlarmTrackSizeMb
		{
			get { return m_alarmTrackSizeMb; }
			set { m_alarmTrackSizeMb = value; }
		}

		private UInt32 m_videoInputChannel;
		public UInt32 VideoInputChannel
		{
			get { return m_videoInputChannel; }
			set { m_videoInputChannel = value; }
		}

		private byte m_encoder;
		public byte Encoder
		{
			get { return m_encoder; }
			set { m_encoder = value; }
		}
		/// <summary>
		/// Holds bytes 93 to 127 so that Get writes back what Set read. Get reads 35 entries, so an
		/// array given to the setter must hold at least 35.
		/// </summary>
		private	byte[] m_reserved = new byte[35];
		public byte[] Reserved
		{
			get { return m_reserved; }
			set { m_reserved = value; }
		}

		public HDPartitionProp() {}
		
		public HDPartitionProp(byte[] arr)
		{
			Set(arr);
		}

		public void Set(byte[] arr)
		{
			// Null input or input under 128 bytes leaves every field unchanged. Bytes past 127 are
			// ignored.
			if (arr==null || arr.Length<128)
				return;

			m_number = ConvertArray.ToUInt32(arr, 0);
			// The name takes bytes 4 to 67, and the size field begins right after it at 68.
			m_name = ConvertArray.ToString(arr, 4, 64);
			m_size = ConvertArray.ToUInt32(arr, 68);
			m_free = ConvertArray.ToUInt32(arr, 72);
			// Unknown codes are mapped by the Parse methods below to fallback members.
			m_videoType = ParseVideoType(arr[76]);
			m_audioType = ParseAudioType(arr[77]);
			m_storageType = ParseStorageType(arr[78]);
			m_videoPreset = arr[79];
			m_alarmTracks = ConvertArray.ToUInt32(arr, 80);
			m_alarmTrackSizeMb = ConvertArray.ToUInt32(arr, 84);
			m_videoInputChannel = ConvertArray.ToUInt32(arr, 88);
			m_encoder = arr[92];

			for (int i=93;i<128;i++)
			{
				m_reserved[i - 93] = arr[i];
			}
		}

		/// <summary>
		/// The result is always 128 bytes. Get writes the enum values cast to byte, so an unknown
		/// code read by Set comes back as the code of its fallback member, not the original byte.
		/// </summary>
		public byte[] Get()
		{
			byte[] res = new byte[128];
			
			ConvertArray.FromUInt32(ref res, 0, m_number);
			ConvertArray.FromString(ref res, 4, 64, m_name);
			ConvertArray.FromUInt32(ref res, 68, m_size);
			ConvertArray.FromUInt32(ref res, 72, m_free);
 			res[76] = (byte)m_videoType;
			res[77] = (byte)m_audioType;
			res[78] = (byte)m_storageType;
			res[79] = m_videoPreset;
			ConvertArray.FromUInt32(ref res, 80, m_alarmTracks);
			ConvertArray.FromUInt32(ref res, 84, m_alarmTrackSizeMb);
			ConvertArray.FromUInt32(ref res, 88, m_videoInputChannel);
			res[92] = m_encoder;

			for (int i=93;i<128;i++)
			{
				res[i] = m_reserved[i - 93];
			}
			return res;
		}

		/// <summary>
		/// Codes 0 to 4 are recognised. Any other byte yields None, the same as 0.
		/// </summary>
		public static HDPartitionPropVideoType ParseVideoType(byte b)
		{
			switch(b)
			{
				case 0:
					return HDPartitionPropVideoType.None;
				case 1:
					return HDPartitionPropVideoType.Mpeg2;
				case 2:
					return HDPartitionPropVideoType.Mpeg2ProgramStream;
				case 3:
					return HDPartitionPropVideoType.Mpeg4_H263;
				case 4:
					return HDPartitionPropVideoType.Mpeg4_H264;
				default:
					return HDPartitionPropVideoType.None;
			}
		}

		/// <summary>
		/// Codes 0 to 2 are recognised, and any other byte yields None.
		/// </summary>
		public static HDPartitionPropAudioType ParseAudioType(byte b)
		{
			switch(b)
			{
				case 0:
					return HDPartitionPropAudioType.None;
				case 1:
					return HDPartitionPropAudioType.G711;
				case 2:
					return HDPartitionPropAudioType.Mpeg2ProgramStream;
				default:
					return HDPartitionPropAudioType.None;
			}
		}

		/// <summary>
		/// Only 1 gives Ring, and every other byte gives Linear.
		/// </summary>
		public static HDPartitionPropStorageType ParseStorageType(byte b)
		{
			switch(b)
			{
				case 0:
					return HDPartitionPropStorageType.Linear;
				case 1:
					return HDPartitionPropStorageType.Ring;
				default:
					return HDPartitionPropStorageType.Linear;
			}
		}
	}
}
