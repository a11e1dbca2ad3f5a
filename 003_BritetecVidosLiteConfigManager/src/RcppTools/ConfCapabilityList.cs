/*
 * Builds a device's capability description (video encoder and decoder streams, audio, serial
 * ports, digital I/O and camera-data entries) either by decoding a big-endian binary capability
 * list or by building entries from a device object, a camera collection or plain counts.
 * Constructors that accept their input first fill the five section lists and then call Init, which
 * derives the summary counts and the first-stream-per-input map from those lists. The count
 * properties only read what Init stored. GetSectionVideo, GetVideoStreamCount and ExistsStreamID
 * scan the video list in order on every call. The Section classes each hold one entry and turn
 * their bit-flag fields into translated display strings through ConfCapabilityList.tr.
 */
using System;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	/// <summary>
	/// All state lives in the five section lists plus the fields derived from them; nothing
	/// recomputes the derived fields after construction.
	/// </summary>
	public class ConfCapabilityList : IReflectionAware
	{

		/// <summary>
		/// Bit flags for a video section's compression field, where one section may carry several
		/// bits. VIDEO_NO_JPEG is the mask 1|2|4|16 = 23, used to count sections offering any
		/// non-JPEG codec.
		/// </summary>
		public enum Compression : int
		{
			VIDEO_COMP_MPEG2 = 1,
			VIDEO_COMP_MPEG4 = 2,
			VIDEO_COMP_H264 = 4, 
			VIDEO_COMP_JPEG = 8,
			VIDEO_COMP_H265 = 16,
			VIDEO_NO_JPEG = VIDEO_COMP_MPEG2 | VIDEO_COMP_MPEG4 | VIDEO_COMP_H264 | VIDEO_COMP_H265
		}

		/// <summary>
		/// Entry lists keep the order in which entries were parsed or added; GetSectionVideo, and
		/// the reads of the first entry in Init and IsHD, depend on that order.
		/// </summary>
		private System.Collections.ArrayList               m_sectionVideo     = new System.Collections.ArrayList();
		private System.Collections.ArrayList               m_sectionAudio     = new System.Collections.ArrayList();
		private System.Collections.ArrayList               m_sectionSerial    = new System.Collections.ArrayList();
		private System.Collections.ArrayList               m_sectionIO        = new System.Collections.ArrayList();
		private System.Collections.ArrayList               m_sectionCameraData= new System.Collections.ArrayList();

		/// <summary>
		/// These counts are set by Init or DeviceCapabilityPriv and stay zero when a constructor
		/// returns early.
		/// </summary>
		private int                                        m_highestVideoInputNo;
		private int                                        m_videoOutputCount;
		private int											m_audioInputCount;
		private int											m_audioOutputCount;
		private int											m_digitalInputCount;
		private int											m_digitalOutputCount;
		private int											m_digitalVirtualInputCount;
		private int											m_cameraDataBilinxCount;
		/// <summary>
		/// Maps each encoder input number to the first type-1 video section seen for it, kept
		/// sorted by input number.
		/// </summary>
		private System.Collections.Generic.SortedList<int, SectionVideo> m_sectionVideoEncoderStream1 = new System.Collections.Generic.SortedList<int, SectionVideo>();
		/// <summary>
		/// Compression bits of the first video section, whatever its type.
		/// </summary>
		private ushort										m_videoCompression;

		/// <summary>
		/// Number of distinct encoder input numbers, not of encoder sections: encoder sections on
		/// inputs 1, 1 and 3 give 2.
		/// </summary>
		public int VideoInputCount
		{
			get
			{
				return m_sectionVideoEncoderStream1.Count;
			}
		}

		/// <summary>
		/// Largest InputNo among encoder sections, so gaps count: inputs 1 and 4 give 4, while
		/// VideoInputCount gives 2.
		/// </summary>
		public int HighestVideoInputNo
		{
			get
			{
				return m_highestVideoInputNo;
			}
		}

		/// <summary>
		/// Largest decoder InputNo, or the count passed to DeviceCapabilityPriv if that is larger,
		/// because Init only raises this field.
		/// </summary>
		public int VideoOutputCount
		{
			get
			{
				return m_videoOutputCount;
			}
		}

		/// <summary>
		/// Identifiers of every video section, encoders and decoders alike, in list order. The
		/// array has one slot per list entry, so a null entry leaves a zero at the end instead of
		/// shortening the array.
		/// </summary>
		public int[] VideoCoderInstanceIds
		{
			get
			{
				int[] ids = new int[m_sectionVideo.Count];
				int cnt = 0;
				foreach (SectionVideo section in m_sectionVideo)
				{
					if (section != null)
						ids[cnt++] = section.Identifier;
				}

				return ids;
			}
		}


		/// <summary>
		/// Largest Identifier across all video sections regardless of type; 0 when the list is
		/// empty.
		/// </summary>
		public int HighestVideoInputLineID
		{
			get
			{
				int highestID = 0;
				foreach (SectionVideo section in m_sectionVideo)
				{
					if (section != null)
					{
						if (highestID < section.Identifier)
							highestID = section.Identifier;
					}
				}

				return highestID;
			}
		}


		/// <summary>
		/// Same maximum, but a section is left out whenever its JPEG bit (8) is set, even if it
		/// also offers other codecs: identifier 2 with compression 4 and identifier 5 with
		/// compression 12 give 2.
		/// </summary>
		public int HighestVideoInputLineIDNoJpeg
		{
			get
			{
				int highestID = 0;
				foreach (SectionVideo section in m_sectionVideo)
				{
					if (section != null && ((int)Compression.VIDEO_COMP_JPEG & section.Compression) != (int)Compression.VIDEO_COMP_JPEG)
					{
						if (highestID < section.Identifier)
							highestID = section.Identifier;
					}
				}

				return highestID;
			}
		}


		/// <summary>
		/// Counts audio encoder sections whose compression matches that of the first audio encoder
		/// section; entries with other compressions are not counted.
		/// </summary>
		public int AudioInputCount
		{
			get
			{
				return m_audioInputCount;
			}
		}

		public int AudioOutputCount
		{
			get
			{
				return m_audioOutputCount;
			}
		}

		/// <summary>
		/// Highest identifier among digital input entries, not the number of entries, so
		/// identifiers 1 and 8 give 8.
		/// </summary>
		public int DigitalInputCount
		{
			get
			{
				return m_digitalInputCount;
			}
		}

		public int DigitalOutputCount
		{
			get
			{
				return m_digitalOutputCount;
			}
		}

		public int DigitalVirtualInputCount
		{
			get
			{
				return m_digitalVirtualInputCount;
			}
		}
		/// <summary>
		/// Highest InputNo among camera-data entries of type 1; other types are ignored.
		/// </summary>
		public int CameraDataBilinxCount
		{
			get
			{
				return m_cameraDataBilinxCount;
			}
		}

		/// <summary>
		/// Counts serial entries directly, unlike the I/O counts, which use the highest identifier.
		/// </summary>
		public int SerialPortCount
		{
			get
			{
				return m_sectionSerial.Count;
			}
		}


		/// <summary>
		/// Returns the live list, not a copy. Entries added through it are seen by the query
		/// methods but not by the counts, which were set during construction.
		/// </summary>
		public System.Collections.ArrayList sectionVideo
		{
			get
			{
				return m_sectionVideo;
			}
		}

		public System.Collections.ArrayList sectionAudio
		{
			get
			{
				return m_sectionAudio;
			}
		}

		public System.Collections.ArrayList sectionSerial
		{
			get
			{
				return m_sectionSerial;
			}
		}

		public System.Collections.ArrayList sectionIO
		{
			get
			{
				return m_sectionIO;
			}
		}

		public System.Collections.ArrayList sectionCameraData
		{
			get
			{
				return m_sectionCameraData;
			}
		}

		/// <summary>
		/// True when GetVideoStreamCount(1) reaches 2, which also happens when input 1 has no JPEG
		/// section at all, because that method then returns 2.
		/// </summary>
		public bool DualStream
		{
			get
			{
				return (GetVideoStreamCount(1) >= 2);
			}
		}

		/// <summary>
		/// Taken from the first video section only.
		/// </summary>
		public ushort VideoCompression
		{
			get
			{
				return m_videoCompression;
			}
		}

		/// <summary>
		/// Live sorted map built by Init; keys are input numbers and values are the first encoder
		/// section for each input.
		/// </summary>
		public System.Collections.Generic.SortedList<int, SectionVideo> SectionVideoEncoderStream1
		{
			get
			{
				return m_sectionVideoEncoderStream1;
			}
		}

		/// <summary>
		/// Decodes a binary capability list: a 6-byte header holding a tag, a total length and a
		/// sub-total length, each a big-endian 16-bit value, followed by sections. A null array, an
		/// array shorter than 6 bytes or a wrong tag leaves every list empty and every count zero,
		/// and Init is not run.
		/// </summary>
		public ConfCapabilityList(byte[] capArr)
		{
			if (capArr == null)
				return;
			// The tag read below touches indexes 0 and 1, and the lengths read after it touch
			// indexes 2 to 5.
			if (capArr.Length < 6)
				return;

			// Read capability list tag

			if (GetUInt16Value(capArr[0], capArr[1]) != 47802)
				return;

			// Read TotalLength

			ushort totalLength = GetUInt16Value(capArr[2], capArr[3]);

			// Read SubTotalLength

			ushort subTotalLength = GetUInt16Value(capArr[4], capArr[5]);

			// Read sub sections

			ParseSections(capArr, 6);
			// Runs after the sections are parsed, so the counts reflect every section that was
			// decoded.
			Init();
		}


		/// <summary>
		/// Builds encoder-only capabilities from a device's camera collection. Only the three
		/// device class types listed below are handled; a null device or any other type yields an
		/// empty object, and Init is not run.
		/// </summary>
		public ConfCapabilityList(Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device)
		{
			if (device == null)
				return;

			switch (device.DeviceClassType)
			{
				case DeviceClassType.Divar:
				case DeviceClassType.DiBos:
				case DeviceClassType.Onvif:
				{
					// Each camera key becomes one encoder section whose identifier and input
					// number both equal the key, with compression 4 (the H.264 bit) and resolution
					// 16 (the Custom bit). The key is cast to ushort, so values outside 0 to 65535
					// wrap.
					foreach (System.Collections.Generic.KeyValuePair<int, ISubDevice> camera in device.Camera)
						m_sectionVideo.Add(new SectionVideo(1, (ushort)camera.Key, 4, (ushort)camera.Key, 16));
					break;
				}
				default:
					return;
			}
			Init();
		}


		/// <summary>
		/// Takes the prepared video sections as given, then appends generated decoder, audio and
		/// I/O entries for the counts and runs Init through DeviceCapabilityPriv. A null list
		/// throws at the foreach.
		/// </summary>
		public ConfCapabilityList(System.Collections.Generic.List<SectionVideo> cameras, int videoOutputCount, int audioInputCount, int audioOutputCount, int digitalInputCount, int digitalOutputCount)
		{
			foreach (SectionVideo v in cameras)
			{
				m_sectionVideo.Add(v);
			}
			DeviceCapabilityPriv(videoOutputCount, audioInputCount, audioOutputCount, digitalInputCount, digitalOutputCount);
		}


		/// <summary>
		/// Same as the list overload, but each dictionary key becomes an encoder section as in the
		/// device constructor; the string values are not used.
		/// </summary>
		public ConfCapabilityList(System.Collections.Generic.Dictionary<int, string> cameras, int videoOutputCount, int audioInputCount, int audioOutputCount, int digitalInputCount, int digitalOutputCount)
		{
			foreach (System.Collections.Generic.KeyValuePair<int, string> kvp in cameras)
				m_sectionVideo.Add(new SectionVideo(1, (ushort)kvp.Key, 4, (ushort)kvp.Key, 16));

			DeviceCapabilityPriv(videoOutputCount, audioInputCount, audioOutputCount, digitalInputCount, digitalOutputCount);
		}


		/// <summary>
		/// Stores the counts, then adds numbered entries 1..n for each count so the lists agree
		/// with them. Init runs last and recomputes from the lists. The audio counts are rebuilt
		/// from the added entries, while the video output and digital counts can only grow past the
		/// passed values. For example, a camera list holding a decoder section with InputNo 3,
		/// combined with videoOutputCount 2, ends with VideoOutputCount 3.
		/// </summary>
		void DeviceCapabilityPriv(int videoOutputCount, int audioInputCount, int audioOutputCount, int digitalInputCount, int digitalOutputCount)
		{
			m_videoOutputCount         = videoOutputCount;
			m_audioInputCount          = audioInputCount;
			m_audioOutputCount         = audioOutputCount;
			m_digitalInputCount        = digitalInputCount;
			m_digitalOutputCount       = digitalOutputCount;

			// Decoder sections are type 2, with identifier and input number both i, compression 4
			// and resolution 16; a count of 0 or less adds none.
			for (int i = 1; i <= videoOutputCount; i++)
				m_sectionVideo.Add(new SectionVideo(2, (ushort)i, 4, (ushort)i, 16));

			// Audio entries use compression 2, which SectionAudio labels G.711; inputs are type 1
			// and outputs type 2.
			for (int i = 1; i <= audioInputCount; i++)
				m_sectionAudio.Add(new SectionAudio(1, (ushort)i, 2));

			for (int i = 1; i <= audioOutputCount; i++)
				m_sectionAudio.Add(new SectionAudio(2, (ushort)i, 2));

			// I/O entries are type 1 for inputs and type 2 for outputs, numbered from 1, so the
			// highest identifier Init finds equals the passed count.
			for (int i = 1; i <= digitalInputCount; i++)
				m_sectionIO.Add(new SectionIO(1, (ushort)i));

			for (int i = 1; i <= digitalOutputCount; i++)
				m_sectionIO.Add(new SectionIO(2, (ushort)i));

			Init();
		}


		/// <summary>
		/// Returns the stream-th video section (counting from 1) whose InputNo equals inputNo,
		/// counting in list order and across all types. A stream of 0, a negative stream or too few
		/// matches give null. With sections for input 2 stored as A then B, stream 2 returns B.
		/// </summary>
		public SectionVideo GetSectionVideo(int inputNo, int stream)
		{
			int count = 0;
			foreach (SectionVideo section in m_sectionVideo)
			{
				if (section.InputNo == inputNo)
				{
					count++;
					if (count == stream)
						return section;
				}
			}

			return null;
		}


		/// <summary>
		/// Counts video sections on the input whose compression shares at least one bit with the
		/// mask, so a section with bits 4|8 matches both the non-JPEG mask and the JPEG mask.
		/// </summary>
		private int GetStreamCount(int inputNo, ushort compression)
		{
			int count = 0;
			foreach (SectionVideo section in m_sectionVideo)
			{
				if (section.InputNo == inputNo && (section.Compression & compression) > 0)
					count++;
			}

			return count;
		}


		/// <summary>
		/// When JPEG sections are present, the result is the number of sections with a non-JPEG
		/// codec minus the number with the JPEG bit. Compressions 4, 4 and 8 give 2 − 1 = 1, and a
		/// single 4|8 section gives 1 − 1 = 0. With no JPEG section the result is a fixed 2, even
		/// when the input has no sections.
		/// </summary>
		public int GetVideoStreamCount(int inputNo)
		{
			int count1 = GetStreamCount(inputNo, (ushort)Compression.VIDEO_NO_JPEG);
			int count2 = GetStreamCount(inputNo, (ushort)Compression.VIDEO_COMP_JPEG);

			if (count2 > 0)
				return count1 - count2;	// If Jpeg is supported. Then Jpeg would be Stream2.
			else
				return 2;	// All cameras do not have a jpeg stream. Always 2 streams.
		}

		/// <summary>
		/// Combines two bytes big-endian: b1 0x01 and b2 0x02 give 0x0102, which is 258.
		/// </summary>
		private ushort GetUInt16Value(byte b1, byte b2)
		{
			ushort res = 0;
		
			res = b1;
			res <<= 8;
			res |= b2;

			return res;
		}


        /// <summary>
        /// Sums the field values and the collection hashes. ArrayList and SortedList do not
        /// override GetHashCode, so the collection terms depend on the instances rather than their
        /// contents. The sum wraps on overflow in an unchecked context.
        /// </summary>
        public override int GetHashCode()
        {
            int value = 0;
            value += m_sectionVideo       !=  null? m_sectionVideo.GetHashCode()       : 0;
            value += m_sectionAudio       !=  null? m_sectionAudio.GetHashCode()       : 0;
            value += m_sectionSerial      !=  null? m_sectionSerial.GetHashCode()      : 0;
            value += m_sectionIO          !=  null? m_sectionIO.GetHashCode()          : 0;
            value += m_sectionCameraData  !=  null? m_sectionCameraData.GetHashCode()  : 0;
            value += m_sectionIO          !=  null? m_sectionIO.GetHashCode()          : 0;
            value += m_highestVideoInputNo;
            value += m_videoOutputCount;
            value += m_audioInputCount;
            value += m_audioOutputCount;
            value += m_digitalInputCount;
            value += m_digitalOutputCount;
            value += m_digitalVirtualInputCount;
            value += m_cameraDataBilinxCount;
            value += m_videoCompression;
            value += m_sectionVideoEncoderStream1 != null ? m_sectionVideoEncoderStream1.GetHashCode() : 0;
            return value;
        }


		/// <summary>
		/// True when a video section on the input has the given identifier and shares at least one
		/// compression bit with the mask. id is cast to ushort before the comparison, so 65537
		/// matches identifier 1.
		/// </summary>
		public bool ExistsStreamID(int inputNo, int id, ushort compression)
		{
			foreach (SectionVideo section in m_sectionVideo)
			{
				if (section.InputNo == inputNo && section.Identifier == (ushort)id && (Compression)(section.Compression & compression) > 0)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Decided only by the first video section in the list, whatever its type; an empty list
		/// gives false.
		/// </summary>
		public bool IsHD()
		{
			if (m_sectionVideo.Count > 0)
			{
				return ((SectionVideo)m_sectionVideo[0]).IsHD();
			}
			else
				return false;
		}

		/// <summary>
		/// Walks the sections that follow the header. Each section starts with three 16-bit values:
		/// type, length and entry count. Entries follow at fixed sizes: 10 bytes for video, 6 for
		/// audio and 4 for serial, I/O and camera data. The next section starts length bytes after
		/// the current header, so length must include the 6 header bytes; for example, two video
		/// entries need a length of 26.
		/// </summary>
		private void ParseSections(byte[] capArr, int index)
		{
			// Stops once fewer than 6 bytes remain for another header.
			while (capArr.Length >= index + 6)
			{
			ushort type           = GetUInt16Value(capArr[index],   capArr[index+1]);
			ushort length         = GetUInt16Value(capArr[index+2], capArr[index+3]);
			ushort noOfCapability = GetUInt16Value(capArr[index+4], capArr[index+5]);

			// A zero length would never advance index, so it ends the walk.
			if (length == 0)
				return;

			int pos = index + 6;

			// Sections of unknown type add nothing but are still skipped by their length.
			switch(type)
			{
				case 1:		// Video
				{
					// Entries are read from pos according to the entry count, independently of
					// length; an entry that runs past the end of the array is dropped by its
					// parser.
					for (int i = 0; i < noOfCapability; i++)
					{
						ParseSectionVideo(capArr, pos);
						pos += 10;
					}
					break;
				}
				case 2:		// Audio
				{
					for (int i = 0; i < noOfCapability; i++)
					{
						ParseSectionAudio(capArr, pos);
						pos += 6;
					}
					break;
				}
				case 3:		// Serial
				{
					for (int i = 0; i < noOfCapability; i++)
					{
						ParseSectionSerial(capArr, pos);
						pos += 4;
					}
					break;
				}
				case 4:		// I/O
				{
					for (int i = 0; i < noOfCapability; i++)
					{
						ParseSectionIO(capArr, pos);
						pos += 4;
					}
					break;
				}
				case 5:		// CameraData
				{
					for (int i = 0; i < noOfCapability; i++)
					{
						ParseSectionCameraData(capArr, pos);
						pos += 4;
					}
					break;
				}
			}

			index += length;
			}
		}


		/// <summary>
		/// Reads one 10-byte video entry made of type, identifier, compression bits, channel and
		/// resolution bits, in that order; the value read as channel becomes the section's InputNo.
		/// </summary>
		private void ParseSectionVideo(byte[] capArr, int index)
		{
			if (capArr.Length < index + 10)
				return;
			ushort type = GetUInt16Value(capArr[index],   capArr[index+1]);
			ushort instance = GetUInt16Value(capArr[index+2], capArr[index+3]);
			ushort compression = GetUInt16Value(capArr[index+4],   capArr[index+5]);
			ushort channel = GetUInt16Value(capArr[index+6],   capArr[index+7]);
			ushort resolution = GetUInt16Value(capArr[index+8],   capArr[index+9]);

			m_sectionVideo.Add(new SectionVideo(type, instance, compression, channel, resolution));
		}


		/// <summary>
		/// Reads a 6-byte audio entry of type, identifier and compression; a truncated entry is
		/// skipped.
		/// </summary>
		private void ParseSectionAudio(byte[] capArr, int index)
		{
			if (capArr.Length < index + 6)
				return;
			ushort type = GetUInt16Value(capArr[index],   capArr[index+1]);
			ushort identifier = GetUInt16Value(capArr[index+2], capArr[index+3]);
			ushort compression = GetUInt16Value(capArr[index+4],   capArr[index+5]);

			m_sectionAudio.Add(new SectionAudio(type, identifier, compression));
		}


		/// <summary>
		/// Reads a 4-byte serial entry made of port-type flags and identifier.
		/// </summary>
		private void ParseSectionSerial(byte[] capArr, int index)
		{
			if (capArr.Length < index + 4)
				return;
			ushort type = GetUInt16Value(capArr[index],   capArr[index+1]);
			ushort identifier = GetUInt16Value(capArr[index+2], capArr[index+3]);

			m_sectionSerial.Add(new SectionSerial(type, identifier));
		}


		/// <summary>
		/// Reads a 4-byte I/O entry; Init counts types 1, 2 and 3 as input, output and virtual
		/// input.
		/// </summary>
		private void ParseSectionIO(byte[] capArr, int index)
		{
			if (capArr.Length < index + 4)
				return;
			ushort type = GetUInt16Value(capArr[index],   capArr[index+1]);
			ushort identifier = GetUInt16Value(capArr[index+2], capArr[index+3]);

			m_sectionIO.Add(new SectionIO(type, identifier));
		}


		/// <summary>
		/// Reads a 4-byte camera-data entry made of type and input number.
		/// </summary>
		private void ParseSectionCameraData(byte[] capArr, int index)
		{
			if (capArr.Length < index + 4)
				return;
			ushort type      = GetUInt16Value(capArr[index],   capArr[index+1]);
			ushort inputNo = GetUInt16Value(capArr[index+2], capArr[index+3]);

			m_sectionCameraData.Add(new SectionCameraData(type, inputNo));
		}


		/// <summary>
		/// Init derives every count from the section lists, so it must run after the lists are
		/// filled. It is not idempotent: the encoder map keeps earlier keys.
		/// </summary>
		private void Init()
		{
			// Count cameras and decoders.
			m_highestVideoInputNo = 0;

			// One pass over the video list fills the encoder map and both video maxima.
			foreach (SectionVideo section in m_sectionVideo)
			{
				if (section != null)
				{
					if (section.Type == 1)
					{
						// Only the first encoder section for each input enters the map, so later
						// streams of the same input can be reached only through GetSectionVideo.
						if (!m_sectionVideoEncoderStream1.ContainsKey(section.InputNo))
							m_sectionVideoEncoderStream1.Add(section.InputNo, section);

						// Find highest input no.
						if (m_highestVideoInputNo < section.InputNo)
							m_highestVideoInputNo = section.InputNo;
					}
					// The decoder count is raised, never lowered, so a larger value already set by
					// DeviceCapabilityPriv is kept.
					if (section.Type == 2 && m_videoOutputCount < section.InputNo)
						m_videoOutputCount = section.InputNo;
				}
			}

			if (m_sectionVideo.Count > 0)
			{
				m_videoCompression = ((SectionVideo)m_sectionVideo[0]).Compression;
			}

			// comp holds the compression of the first audio input seen, and later inputs count
			// only when their compression equals it, so compressions 2, 2 and 4 give 2. If the
			// first input's compression is 0, the next input is still counted and its compression
			// becomes the reference.
			ushort comp = 0;
			// Count audio inputs.
			m_audioInputCount = 0;
			m_audioOutputCount = 0;
			foreach (SectionAudio section in m_sectionAudio)
			{
				if (section != null)
				{
					if (section.Type == 1)
					{
						if (comp == 0)
						{
							comp = section.Compression;
							m_audioInputCount++;
						}
						else if (comp == section.Compression)
							m_audioInputCount++;
					}
					// Outputs are counted from zero, so each output section is counted once.
					if (section.Type == 2)
						m_audioOutputCount++;
				}
			}

			// The digital counts use the highest identifier for each type and start from their
			// current values rather than from zero.
			foreach (SectionIO section in m_sectionIO)
			{
				if (section == null)
					return;
				if (section.Type == 1 && m_digitalInputCount < section.Identifier)
					m_digitalInputCount = section.Identifier;
				if (section.Type == 2 && m_digitalOutputCount < section.Identifier)
					m_digitalOutputCount = section.Identifier;
				if (section.Type == 3 && m_digitalVirtualInputCount < section.Identifier)
					m_digitalVirtualInputCount = section.Identifier;
			}

			foreach (SectionCameraData section in m_sectionCameraData)
			{
				if (section == null)
					return;
				if (section.Type == 1 && m_cameraDataBilinxCount < section.InputNo)
					m_cameraDataBilinxCount = section.InputNo;
			}
		}

		/// <summary>
		/// Translates a display string through the shared translator with the context name
		/// DeviceCapability; all the Section classes use it for their labels.
		/// </summary>
		public static string tr(string text)
		{
			return Britetec.Translator.Translate("DeviceCapability", text);
		}

	}


	/// <summary>
	/// One video stream capability: type (1 encoder, 2 decoder), identifier, compression bits,
	/// input number and resolution bits.
	/// </summary>
	public class SectionVideo
	{
		/// <summary>
		/// Same bit values as ConfCapabilityList.Compression, but typed as ushort.
		/// </summary>
		public enum CompressionEnum : ushort
		{
			MPEG2 = 1,
			MPEG4 = 2,
			H264 = 4,
			JPEG = 8,
			H265 = 16,
		}

		/// <summary>
		/// Each resolution is one bit, so the resolution field can hold a set of them; Custom
		/// (0x10) has no label in GetResolutionString.
		/// </summary>
		public enum ResolutionEnum : ushort
		{
			QCIF		= 0x01,
			CIF			= 0x02,
			_2CIF		= 0x04,
			_4CIF		= 0x08,
			Custom		= 0x10,
			QVGA		= 0x20,
			VGA			= 0x40,
			HD720		= 0x80,
			HD1080		= 0x100,
			WD144		= 0x200,
			WD288		= 0x400,
			WD432		= 0x800,
			HD2592x1944	= 0x1000,
		}

		public enum TypeEnum
		{
			Encoder = 1,
			Decoder = 2,
		}

		/// <summary>
		/// Label table filled on the first GetResolutionString call; the labels are translated at
		/// that moment and kept afterwards.
		/// </summary>
		private static System.Collections.Generic.Dictionary<ResolutionEnum, string> s_resolutions;

		private ushort m_type;
		public ushort Type
		{
			get { return m_type; }
			set { m_type = value; }
		}

		private ushort m_identifier;
		public ushort Identifier
		{
			get { return m_identifier; }
			set { m_identifier = value; }
		}

		private ushort m_compression;
		public ushort Compression
		{
			get { return m_compression; }
			set { m_compression = value; }
		}

		private ushort m_inputNo;
		public ushort InputNo
		{
			get { return m_inputNo; }
			set { m_inputNo = value; }
		}

		private ushort m_resolution;
		public ushort Resolution
		{
			get { return m_resolution; }
			set { m_resolution = value; }
		}

		public SectionVideo(ushort type, ushort identifier, ushort compression, ushort inputNo, ushort resolution)
		{
			m_type = type;
			m_identifier = identifier;
			m_compression = compression;
			m_inputNo = inputNo;
			m_resolution = resolution;
		}


		/// <summary>
		/// Maps types 1 and 2 to translated labels; any other value gives an empty string.
		/// </summary>
		public static string GetTypeString(ushort type)
		{
			string text;

			switch (type)
			{
				case 1:
					text = ConfCapabilityList.tr("Encoder");
					break;
				case 2:
					text = ConfCapabilityList.tr("Decoder");
					break;
				default:
					text = "";
					break;
			}


			return text;
		}


		/// <summary>
		/// Joins the translated names of all set bits in the order MPEG-2, MPEG-4, H.264, JPEG,
		/// H.265. For example, 12 (4|8) gives "H.264, JPEG", and 0 gives an empty string.
		/// </summary>
		public static string GetCompressionString(ushort compression)
		{
			string text = "";

			if ((((ushort)CompressionEnum.MPEG2)&compression) == (ushort)CompressionEnum.MPEG2)
				text += ConfCapabilityList.tr("MPEG-2");
			if ((((ushort)CompressionEnum.MPEG4)&compression) == (ushort)CompressionEnum.MPEG4)
			{
				if (text.Length > 0)
					text += ", ";
				text += ConfCapabilityList.tr("MPEG-4");
			}
			if ((((ushort)CompressionEnum.H264)&compression) == (ushort)CompressionEnum.H264)
			{
				if (text.Length > 0)
					text += ", ";
				text += ConfCapabilityList.tr("H.264");
			}
			if ((((ushort)CompressionEnum.JPEG)&compression) == (ushort)CompressionEnum.JPEG)
			{
				if (text.Length > 0)
					text += ", ";
				text += ConfCapabilityList.tr("JPEG");
			}
			if ((((ushort)CompressionEnum.H265) & compression) == (ushort)CompressionEnum.H265)
			{
				if (text.Length > 0)
					text += ", ";
				text += ConfCapabilityList.tr("H.265");
			}

			return text;
		}


		/// <summary>
		/// Returns one untranslated name, for the first set bit in the same order, so 12 gives
		/// "H264"; a value with no known bit gives an empty string.
		/// </summary>
		public static string GetCompressionDBString(ushort compression)
		{
			if ((((ushort)CompressionEnum.MPEG2)&compression) == (ushort)CompressionEnum.MPEG2)
				return "MPEG2";
			if ((((ushort)CompressionEnum.MPEG4)&compression) == (ushort)CompressionEnum.MPEG4)
				return "MPEG4";
			if ((((ushort)CompressionEnum.H264)&compression) == (ushort)CompressionEnum.H264)
				return "H264";
			if ((((ushort)CompressionEnum.JPEG)&compression) == (ushort)CompressionEnum.JPEG)
				return "JPEG";
			if ((((ushort)CompressionEnum.H265) & compression) == (ushort)CompressionEnum.H265)
				return "H265";

			return "";
		}

		/// <summary>
		/// Maps the untranslated names back to values, matched case-insensitively through ToLower.
		/// Any unknown string falls back to H264, and null throws.
		/// </summary>
		public static CompressionEnum GetCompression(string compression)
		{
			switch (compression.ToLower())
			{
				case "h264": return CompressionEnum.H264;
				case "h265": return CompressionEnum.H265;
				case "jpeg": return CompressionEnum.JPEG;
				case "mpeg2": return CompressionEnum.MPEG2;
				case "mpeg4": return CompressionEnum.MPEG4;
				default: return CompressionEnum.H264;
			}
		}


		/// <summary>
		/// Counts the defined resolution bits set in this section, Custom included: 0x180 (HD720
		/// and HD1080) gives 2.
		/// </summary>
		public int ResolutionsCount()
		{
			int count = 0;

			System.Array versions = System.Enum.GetValues (typeof(ResolutionEnum));
			foreach (ushort e in versions)
			{
				if ((e&m_resolution) == e)
					count++;
			}

			return count;
		}


		/// <summary>
		/// Builds a comma-separated list of translated labels for the set bits, in ascending bit
		/// order. Bits without a label, such as Custom, are skipped, so 0x12 gives only the CIF
		/// label.
		/// </summary>
		public static string GetResolutionString(ushort resolution)
		{
			if (s_resolutions == null)
			{
				s_resolutions = new System.Collections.Generic.Dictionary<ResolutionEnum,string>
				{
					{ResolutionEnum.QCIF,	ConfCapabilityList.tr("QCIF")},
					{ResolutionEnum.CIF,	ConfCapabilityList.tr("CIF")},
					{ResolutionEnum._2CIF,	ConfCapabilityList.tr("2CIF")},
					{ResolutionEnum._4CIF,	ConfCapabilityList.tr("4CIF")},

					{ResolutionEnum.QVGA,	ConfCapabilityList.tr("QVGA")},
					{ResolutionEnum.VGA,	ConfCapabilityList.tr("VGA")},
					{ResolutionEnum.HD720,	ConfCapabilityList.tr("HD720")},
					{ResolutionEnum.HD1080,	ConfCapabilityList.tr("HD1080")},
					{ResolutionEnum.WD144,	ConfCapabilityList.tr("256x144")},
					{ResolutionEnum.WD288,	ConfCapabilityList.tr("512x288")},
					{ResolutionEnum.WD432,	ConfCapabilityList.tr("768x432")},
					{ResolutionEnum.HD2592x1944,	ConfCapabilityList.tr("5MP") },
				};
			}

			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			System.Array versions = System.Enum.GetValues (typeof(ResolutionEnum));
			foreach (ushort e in versions)
			{
				
				if ((e&resolution) == e && s_resolutions.ContainsKey((ResolutionEnum)e))
				{
					if (sb.Length > 0)
						sb.Append(", ");
					sb.Append(s_resolutions[(ResolutionEnum)e]);
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Chooses a resolution mainly by height; only height 288 also looks at width. 1280x720
		/// gives HD720, 704x288 gives _2CIF, and 640x288 or any unlisted height gives Custom.
		/// </summary>
		public static ResolutionEnum GetResolution(int width, int height)
		{
			switch (height)
			{
				case 144: return ResolutionEnum.QCIF;
				case 288:
				{
					switch (width)
					{
						case 352: return ResolutionEnum.CIF;
						case 704: return ResolutionEnum._2CIF;
						default: return ResolutionEnum.Custom;
					}
				}
				case 576: return ResolutionEnum._4CIF;
				case 240: return ResolutionEnum.QVGA;
				case 480: return ResolutionEnum.VGA;
				case 720: return ResolutionEnum.HD720;
				case 1080: return ResolutionEnum.HD1080;
				default: return ResolutionEnum.Custom;
			}
		}

		/// <summary>
		/// True when codingType is one of the five listed coding types and this section has the
		/// matching compression bit.
		/// </summary>
		public bool IsCompression(Britetec.VidosLite.ConfigManager.Utility.CodingType codingType)
		{
			if ((((ushort)CompressionEnum.MPEG2)&this.m_compression) == (ushort)CompressionEnum.MPEG2 && codingType == Britetec.VidosLite.ConfigManager.Utility.CodingType.MPEG_2)
				return true;
			if ((((ushort)CompressionEnum.MPEG4)&this.m_compression) == (ushort)CompressionEnum.MPEG4 && codingType == Britetec.VidosLite.ConfigManager.Utility.CodingType.MPEG_4)
				return true;
			if ((((ushort)CompressionEnum.H264)&this.m_compression) == (ushort)CompressionEnum.H264 && codingType == Britetec.VidosLite.ConfigManager.Utility.CodingType.H264)
				return true;
			if ((((ushort)CompressionEnum.JPEG)&this.m_compression) == (ushort)CompressionEnum.JPEG && codingType == Britetec.VidosLite.ConfigManager.Utility.CodingType.JPEG)
				return true;
			if ((((ushort)CompressionEnum.H265)&this.m_compression) == (ushort)CompressionEnum.H265 && codingType == Britetec.VidosLite.ConfigManager.Utility.CodingType.H265)
				return true;

			return false;
		}


		/// <summary>
		/// True when every bit of resolution is set here, so a combined value needs all of its
		/// bits.
		/// </summary>
		public bool IsResolution(ResolutionEnum resolution)
		{
			return ((((ushort)resolution)&this.m_resolution) == (ushort)resolution);
		}

		/// <summary>
		/// True if any of the HD720, HD1080 or HD2592x1944 bits is set.
		/// </summary>
		public bool IsHD()
		{
			if ((((ushort)ResolutionEnum.HD720)&this.m_resolution) == (ushort)ResolutionEnum.HD720)
				return true;
			if ((((ushort)ResolutionEnum.HD1080)&this.m_resolution) == (ushort)ResolutionEnum.HD1080)
				return true;
			if ((((ushort)ResolutionEnum.HD2592x1944) & this.m_resolution) == (ushort)ResolutionEnum.HD2592x1944)
				return true;

			return false;
		}

	}


	/// <summary>
	/// One audio capability entry: type (1 encoder, 2 decoder), identifier and compression bits.
	/// </summary>
	public class SectionAudio
	{
		public enum CompressionEnum
		{
			MPEG2 = 1,
			G711 = 2,
			AAC = 4
		}

		public enum TypeEnum
		{
			Encoder = 1,
			Decoder = 2,
		}

		private ushort m_type;
		public ushort Type
		{
			get { return m_type; }
			set { m_type = value; }
		}

		private ushort m_identifier;
		public ushort Identifier
		{
			get { return m_identifier; }
			set { m_identifier = value; }
		}

		private ushort m_compression;
		public ushort Compression
		{
			get { return m_compression; }
			set { m_compression = value; }
		}


		public SectionAudio(ushort type, ushort identifier, ushort compression)
		{
			m_type = type;
			m_identifier = identifier;
			m_compression = compression;
		}


		public static string GetTypeString(ushort type)
		{
			string text;

			switch (type)
			{
				case 1:
					text = ConfCapabilityList.tr("Encoder");
					break;
				case 2:
					text = ConfCapabilityList.tr("Decoder");
					break;
				default:
					text = "";
					break;
			}


			return text;
		}


		/// <summary>
		/// Joins the translated names of the set bits in the order MPEG-2, G.711, AAC; 6 gives
		/// "G.711, AAC".
		/// </summary>
		public static string GetCompressionString(ushort compression)
		{
			string text = "";

			if ((((ushort)CompressionEnum.MPEG2)&compression) == (ushort)CompressionEnum.MPEG2)
				text += ConfCapabilityList.tr("MPEG-2");
			if ((((ushort)CompressionEnum.G711)&compression) == (ushort)CompressionEnum.G711)
			{
				if (text.Length > 0)
					text += ", ";
				text += ConfCapabilityList.tr("G.711");
			}
			if ((((ushort)CompressionEnum.AAC)&compression) == (ushort)CompressionEnum.AAC)
			{
				if (text.Length > 0)
					text += ", ";
				text += ConfCapabilityList.tr("AAC");
			}

			return text;
		}
	}


	/// <summary>
	/// One serial port entry; its type is a bit set of interface kinds.
	/// </summary>
	public class SectionSerial
	{
		public enum TypeEnum
		{
			RS232 = 1,
			RS485 = 2,
			RS422 = 4,
		}

		private ushort m_type;
		public ushort Type
		{
			get { return m_type; }
			set { m_type = value; }
		}

		private ushort m_identifier;
		public ushort Identifier
		{
			get { return m_identifier; }
			set { m_identifier = value; }
		}


		public SectionSerial(ushort type, ushort identifier)
		{
			m_type = type;
			m_identifier = identifier;
		}


		/// <summary>
		/// Unlike the other type strings, this one treats type as flags, so 3 gives "RS-232,
		/// RS-485".
		/// </summary>
		public static string GetTypeString(ushort type)
		{
			string text = "";

			if ((((ushort)TypeEnum.RS232)&type) == (ushort)TypeEnum.RS232)
				text += ConfCapabilityList.tr("RS-232");
			if ((((ushort)TypeEnum.RS485)&type) == (ushort)TypeEnum.RS485)
			{
				if (text.Length > 0)
					text += ", ";
				text += ConfCapabilityList.tr("RS-485");
			}
			if ((((ushort)TypeEnum.RS422)&type) == (ushort)TypeEnum.RS422)
			{
				if (text.Length > 0)
					text += ", ";
				text += ConfCapabilityList.tr("RS-422");
			}

			return text;
		}
	}


	/// <summary>
	/// One digital I/O entry: type (1 input, 2 output, 3 virtual input) and identifier.
	/// </summary>
	public class SectionIO
	{
		public enum TypeEnum
		{
			Input = 1,
			Output = 2,
			VirtualInput = 3
		}

		private ushort m_type;
		public ushort Type
		{
			get { return m_type; }
			set { m_type = value; }
		}

		private ushort m_identifier;
		public ushort Identifier
		{
			get { return m_identifier; }
			set { m_identifier = value; }
		}


		public SectionIO(ushort type, ushort identifier)
		{
			m_type = type;
			m_identifier = identifier;
		}


		/// <summary>
		/// Matches type exactly, so combined values give an empty string.
		/// </summary>
		public static string GetTypeString(ushort type)
		{
			string text;

			switch (type)
			{
				case 1:
					text = ConfCapabilityList.tr("Input");
					break;
				case 2:
					text = ConfCapabilityList.tr("Output");
					break;
				case 3:
					text = ConfCapabilityList.tr("Virtual input");
					break;
				default:
					text = "";
					break;
			}


			return text;
		}
	}

	/// <summary>
	/// One camera-data entry: a type and the input number it belongs to.
	/// </summary>
	public class SectionCameraData
	{
		public enum TypeEnum
		{
			Bilinx	= 1,
		}

		private ushort m_type;
		public ushort Type
		{
			get { return m_type; }
			set { m_type = value; }
		}

		private ushort m_inputNo;
		public ushort InputNo
		{
			get { return m_inputNo; }
			set { m_inputNo = value; }
		}


		public SectionCameraData(ushort type, ushort inputNo)
		{
			m_type = type;
			m_inputNo = inputNo;
		}


		/// <summary>
		/// Only type 1 has a label; any other value gives an empty string.
		/// </summary>
		public static string GetTypeString(ushort type)
		{
			string text;

			switch (type)
			{
				case 1:
				text = ConfCapabilityList.tr("Bilinx");
				break;
				default:
				text = "";
				break;
			}
			return text;
		}
	}
}
