/*
 * Holds timeline configuration data and reads VCA configuration blobs. TrackConfigEntry marks a
 * time span linked to its neighbours through prev and next, and ConfigInfo holds an id, a name and
 * a 16-byte hash. VCAConfigIterator walks a buffer of tag-length-payload records.
 * VCAConfigTagCollection uses two iterators, one over the top level and one inside the first
 * matching container, to fill a ConfigInfo.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.TimeLine
{
    /// <summary>
    /// Span bounds are Windows file-time ticks in UTC, as IsInside compares them. prev and next let
    /// entries form a doubly linked list.
    /// </summary>
    public class TrackConfigEntry
    {
        public byte[] Hash;
        public uint ID;
        public byte configID;
        public DateTime time;
        public long startTime;
        public long endTime;
        public TrackConfigEntry prev, next;

        public TrackConfigEntry()
        {
            startTime = 0;
            endTime = 0;
            ID = 0;
            next = prev = null;
        }

        public TrackConfigEntry(long start, long end)
        {
            startTime = start;
            endTime = end;
            ID = 0;
            next = prev = null;
        }

        /// <summary>
        /// Half-open test: with startTime 100 and endTime 200, a time whose file-time value is 100
        /// is inside, and one at 200 is not.
        /// </summary>
        public bool IsInside(DateTime t)
        {
            long tm = t.ToFileTimeUtc();
            return ((tm >= startTime) && (tm < endTime));
        }
    }

    public class ConfigInfo
    {
        public byte id;
        public string name;
        public byte[] hash;

        public ConfigInfo()
        {
            id = 0;
            name = null;
            hash = null;
        }

        public ConfigInfo(byte xid, string xname, byte[] xhash)
        {
            id = xid;
            name = xname;
            hash = xhash;
        }
    }

    /// <summary>
    /// Each record is a 2-byte big-endian ID, a 2-byte big-endian length and that many payload
    /// bytes. The first 4 bytes of the region are skipped before the first record. After any failed
    /// step HasTag is false, and later NextTag calls return false.
    /// </summary>
    public class VCAConfigIterator
    {
        private uint m_index;
        private byte[] m_data;
        private uint m_tagLength;
        private uint m_tagID;
        private byte[] m_payload;
        private bool m_hasTag;
        private uint m_size, m_offset;

        public byte[] Buffer
        {
            get { return m_data; }
        }

        public bool HasTag
        {
            get { return m_hasTag; }
        }

        public uint TagLength
        {
            get { return m_tagLength; }
        }

        public uint TagID
        {
            get { return m_tagID; }
        }

        public byte[] TagPayload	// payload only (total tagLength is tagLength * sizeof(uint32)
        {
            get { return m_payload; }
        }

        public uint TagBegin	// index where the payload of the current/last tag starts
        {
            get { return m_index - m_tagLength; }
        }

        public VCAConfigIterator(ref byte[] data)
        {
            m_data = data;
            m_size = (uint)m_data.Length;
            m_offset = 0;
            FirstTag();
        }

        /// <summary>
        /// Limits the walk to size bytes of data starting at index; used for records nested inside
        /// a payload.
        /// </summary>
        public VCAConfigIterator(ref byte[] data, uint index, uint size)
        {
            m_data = data;
            m_size = size;
            m_offset = index;
            FirstTag();
        }

        public bool FirstTag()
        {
            // Skips the 4 bytes at the start of the region.
            m_index = m_offset + 4;
            m_hasTag = true;
            return NextTag();
        }

        public bool NextTag()
        {
            // we are at the end of the buffer

            if (!m_hasTag)
            {
                return false;
            }

            m_hasTag = false;

            // This header check uses the whole array length, while the payload check below uses
            // the region end.
            if (((long)(m_data.Length - m_index)) < 4)
            {
                return false;
            }

            // For example, the bytes 00 30 00 11 give ID 0x30 and length 17.
            m_tagID = ((uint)m_data[m_index]) << 8;
            m_index++;
            m_tagID += (uint)m_data[m_index];
            m_index++;
            m_tagLength = ((uint)m_data[m_index]) << 8;
            m_index++;
            m_tagLength += (uint)m_data[m_index];
            m_index++;

            // The region end is clipped to the array, so a size that reaches past the buffer
            // cannot read beyond it.
            long end = Math.Min((long)m_size + m_offset, (long)m_data.Length);

            if ((end - m_index) < m_tagLength)
            {
                return false;
            }

            // An all-zero header ends the walk.
            if ((m_tagID == 0) && (m_tagLength == 0))
            {
                return false;
            }

            m_hasTag = true;
            m_payload = new byte[m_tagLength];

            for (int i = 0; i < m_tagLength; ++i)
            {
                m_payload[i] = m_data[i + m_index];
            }

            // Leaves m_index at the next header, so TagBegin points back at the first byte of this
            // payload.
            m_index += m_tagLength;
            return true;
        }
    }

    public class VCAConfigTagCollection
    {
        public enum Tag
        {
            VCAConfigContainer = 0x10,
            VCDConfigInfoTag = 0x30,
            VCDConfigNameTag = 0x33,
        }

        ConfigInfo m_info = null;

        public ConfigInfo Info
        {
            get { return m_info; }
        }

        /// <summary>
        /// A null or empty buffer leaves Info null. Otherwise Info is created even when no matching
        /// tags are found, keeping id 0 and a null name and hash.
        /// </summary>
        public VCAConfigTagCollection(byte[] data)
        {
            if ((data == null) || (data.Length == 0))
            {
                return;
            }

            VCAConfigIterator cfgContainerIter=null;
            VCAConfigIterator header = new VCAConfigIterator(ref data);
            m_info = new ConfigInfo();

            while (header.HasTag)
            {
                // Only a container tag whose second payload byte has bit 0x04 set is read, and
                // only the first such container.
                if ((header.TagID == (uint)Tag.VCAConfigContainer)
                    && (header.TagLength > 1)
                    && ((header.TagPayload[1] & 0x04) != 0))
                {
                    // The nested region starts one byte into the container payload and covers the
                    // rest of it. FirstTag skips 4 more bytes, so inner records begin at payload
                    // byte 5. For example, a 40-byte payload gives a 39-byte region starting at
                    // payload byte 1.
                    cfgContainerIter = new VCAConfigIterator(ref data,
                        header.TagBegin + 1, header.TagLength - 1);

                    while (cfgContainerIter.HasTag)
                    {
                        switch (cfgContainerIter.TagID)
                        {
                            case (uint)Tag.VCDConfigInfoTag:
                                extractVCDConfigInfo(cfgContainerIter.TagPayload);
                                break;

                            case (uint)Tag.VCDConfigNameTag:
                                extractVCDConfigName(cfgContainerIter.TagPayload);
                                break;
                        }

                        cfgContainerIter.NextTag();
                    }

                    // Stops the outer walk after the first qualifying container.
                    break;
                }

                header.NextTag();
            }
        }

        /// <summary>
        /// Byte 0 is the config id. The next 16 bytes become the hash only when the body has at
        /// least 17 bytes, so a 16-byte body sets only the id.
        /// </summary>
        private void extractVCDConfigInfo(byte[] body)
        {
            if (body.Length == 0)
            {
                return;
            }

            m_info.id = body[0];

            if (body.Length > 16)
            {
                m_info.hash = new byte[16];
                Array.Copy(body, 1, m_info.hash, 0, 16);
            }
        }

        /// <summary>
        /// Two zero bytes stand for an empty name and leave name null. Any other body is decoded as
        /// UTF-16 big-endian; for example, 00 41 00 42 gives "AB".
        /// </summary>
        private void extractVCDConfigName(byte[] body)
        {
            if ((body.Length == 2) && (body[0] == 0) && (body[1] == 0))
            {
                return;
            }

            m_info.name = Encoding.BigEndianUnicode.GetString(body);
        }
    }
}
