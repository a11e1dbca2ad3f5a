using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
    /// <summary>
    /// Streaming wrapper around an Asn structure.
    /// All read operations move the internal offset to the next entry.
    /// </summary>
    public class Asn1Stream
    {
        // Raw data of the wrapped ASN structure
        byte[] data;

        /// <summary>
        /// readpos is the next byte to read; writepos is the next byte to write, and for a stream
        /// wrapped over existing data it also marks where that stream ends.
        /// </summary>
        int readpos;
        int writepos;

        // ASN OID dictionary to cache conversion of string to the byte array
        static Dictionary<string, byte[]> oidDictionary;
        
        /// <summary>
        /// Create a new empty stream
        /// </summary>
        public Asn1Stream()
        {
            readpos = writepos = 0;
            // An empty array rather than null, so EOF and the read methods can index data without
            // a null check.
            data = new byte[0];
        }

        /// <summary>
        /// Create a new, empty stream of a specified size
        /// </summary>
        /// <param name="size">size of the stream</param>
        public Asn1Stream(int size)
        {
            data = new byte[size];
            readpos = writepos = 0;
        }
        
        /// <summary>
        /// Create a stream on existing data
        /// </summary>
        /// <param name="_data">wrapped data</param>
        /// <param name="start">Starting position within the stream</param>
        /// <param name="end">End position within the stream. -1 will default to the whole array</param>
        public Asn1Stream(byte[] _data, int start = 0, int end = -1)
        {
            data = _data;
            readpos = start;
            // For a sub-stream returned by ReadSequence, end is the byte just past the sequence.
            // Only writepos holds it; EOF checks against it, ReadHeader against the whole array.
            writepos = end >= 0 ? end : data.Length;
        }

        /// <summary>
        /// Is the wrapped data is empty
        /// </summary>
        public bool Empty
        {
            get { return data == null || data.Length == 0; }
        }

        /// <summary>
        /// Current read position within the data array
        /// </summary>
        public int Readpos
        {
            get { return readpos; }
        }

        /// <summary>
        /// Reached the end of the wrapped data?
        /// </summary>
        public bool EOF
        {
            get { return readpos >= writepos || readpos >= data.Length; }
        }

        /// <summary>
        /// Read a long integer at the current position
        /// </summary>
        /// <param name="_default">If no integer has been found, return this instead</param>
        /// <returns>An integer or _default if none was found at the current position</returns>
        public int ReadInt(int _default = -1)
        {
            // _default is returned only when the next element is not an INTEGER. A zero-length
            // INTEGER gives 0 from ReadHeader and so also returns _default.
            int res = _default;
            int ilen = ReadHeader(Asn1Types.Integer);
            if (ilen == 1) {
                // A one-byte value is returned unsigned: 0xFF reads as 255, not -1.
                return data[readpos++];
            } else if (ilen > 0) {
                res = 0;
                // Big-endian accumulation with no sign extension. Values longer than 4 bytes shift
                // the high bytes out of the int.
                while (--ilen >= 0)
                    res = (res << 8) | data[readpos++];
            }
            return res;
        }

        /// <summary>
        /// Read an Asn1 version element at the current position
        /// </summary>
        /// <returns>The version or 0 if no element was found at the current position</returns>
        public int ReadVersion()
        {
            int res = 0;
            // Asn1Types.Version is split into its class and number bits here, matching the raw
            // Asn1Types.Version byte that WriteVersion writes as the tag; the INTEGER inside follows.
            if (ReadHeader((Asn1Types)((int)Asn1Types.Version & 0x3F), (Asn1Class)((int)Asn1Types.Version & 0xC0)) < 0)
                return res;
            int ilen = ReadHeader(Asn1Types.Integer);
            if (ilen == 1) {
                return data[readpos++];
            } else if (ilen > 0) {
                while (--ilen >= 0)
                    res = (res << 8) | data[readpos++];
            }
            return res;
        }

        /// <summary>
        /// Read a sequence
        /// </summary>
        /// <returns>A new Asn1Stream of the sequence</returns>
        public Asn1Stream ReadSequence()
        {
            int slen = ReadHeader(Asn1Types.Sequence, Asn1Class.Universal);
            // A missing sequence gives an empty stream, not null, so callers can chain reads and
            // get EOF straight away.
            if (slen < 0)
                return new Asn1Stream();

            var start = readpos;
            // The parent skips the whole sequence body, so its next read starts at the element
            // after it.
            readpos += slen;

            // The child shares the parent's array and starts reading at the body.
            return new Asn1Stream(data, start, start+slen);
        }

        /// <summary>
        /// Read an OID
        /// </summary>
        /// <returns>The resulting OID as a string</returns>
        public string ReadOID()
        {
            int slen = ReadHeader(Asn1Types.OID, Asn1Class.Universal);
            if (slen < 0)
                return string.Empty;

            var start = readpos;
            readpos += slen;

            // end is exclusive; GetOID copies end - start bytes.
            return GetOID(data, start, start + slen);
        }

        string GetOID(byte[] data, int start, int end)
        {
            return OidByteArrayToString( data.Skip(start).Take(end - start).ToArray() ) ;
        }

        public string OidByteArrayToString(byte[] data)
        {
            StringBuilder retval = new StringBuilder();
            // The first byte holds the first two arcs as first*40 + second. For example, 0x2A = 42
            // decodes to "1.2".
            byte b1 = (byte)(data[0] / 40);
            byte b2 = (byte)(data[0] % 40);
            // A first arc can only be 0, 1 or 2, so for arc 2 the overflow goes into the second
            // arc. For example, 0x78 = 120 gives 3*40 rather than 1, so it becomes 2.40. b2 is a
            // byte, so a second arc above 255 wraps.
            if (b1 > 2)
            {
                b2 += (byte)((b1 - 2) * 40);
                b1 = 2;
            }
            retval.Append(string.Format("{0}.{1}", b1, b2));
            long value = 0;
            // b1 is reused as the loop index. As a byte it wraps after 255, so an OID body longer
            // than 255 bytes never ends this loop.
            for (b1 = 1; b1 < data.Length; b1++)
            {
                // Each byte adds 7 bits. The high bit set means more bytes follow, so 0x86 0x48
                // gives 6*128+72 = 840.
                value = ((value) << 7) | (byte)(data[b1] & (byte)0x7F);
                if ((data[b1] & (byte)0x80) != 0x80)
                {
                    retval.Append(".");
                    retval.Append(value);
                    value = 0;
                }
            }

            return retval.ToString();
        }

        // Read an entire sequence from the stream, and return a byte array of that sequence

        /// <summary>
        /// Read an entire sequence from the stream
        /// </summary>
        /// <returns>the sequence as a byte array</returns>
        public byte[] ReadSequenceRaw()
        {
            return ReadTagRaw((int)Asn1Types.Sequence, 0);
        }

        /// <summary>
        /// Read an entire tag from the stream
        /// </summary>
        /// <param name="tag">tag to read</param>
        /// <returns>tag as a byte array</returns>
        public byte[] ReadTagRaw(int tag)
        {
            // The low 6 bits are the tag number; bits 0xC0 are the class. The constructed bit 0x20
            // stays inside the number, which is how Sequence (0x30) is matched.
            return ReadTagRaw(tag & 0x3F, tag & 0xC0);
        }

        /// <summary>
        /// Read an entire tag from the stream
        /// </summary>
        /// <param name="tag">tag to read</param>
        /// <param name="asn1Class">Asn1 class</param>
        /// <returns>tag as a byte array</returns>
        public byte[] ReadTagRaw(int tag, int asn1Class)
        {
            // Only the content is returned; the tag and length bytes are consumed but not copied.
            int slen = IsTag(tag, asn1Class);
            if (slen < 0)
                return null;

            byte[] res = new byte[slen];
            Array.Copy(data, readpos, res, 0, slen);
            readpos += slen;

            return res;
        }

        /// <summary>
        /// Read the outer sequence + header.  Return the complete sequence as a raw byte array
        /// </summary>
        /// <returns>the sequence + header as a byte array</returns>
        public byte[] ReadOuterSequence()
        {
            var startpos = readpos;

            int slen = ReadHeader(Asn1Types.Sequence, Asn1Class.Universal);
            if (slen < 0)
                return null;

            // The length includes the tag and length bytes read by ReadHeader. For example, 30 82
            // 01 00 gives 256 + 4 = 260 bytes.
            int len = slen + readpos - startpos;
            byte[] res = new byte[len];
            Array.Copy(data, startpos, res, 0, len);
            readpos += slen;

            return res;
        }

        /// <summary>
        /// Skip over the next field in the stream without reading it
        /// </summary>
        public void SkipAny()
        {
            int tag = ReadTag();
            // ReadTag leaves readpos unchanged, so ReadHeader starts again at the tag byte. For a
            // multibyte tag, masking with 0x3F may not match, and then nothing is skipped.
            int len = ReadHeader((Asn1Types)(tag & 0x3F), (Asn1Class)(tag & 0xC0));
            if (len > 0)
                readpos += len;
        }

        /// <summary>
        /// Skip a an element without reading it
        /// </summary>
        /// <param name="type">element type to skip</param>
        public void Skip(Asn1Types type)
        {
            int len = ReadHeader(type, Asn1Class.Universal);
            if (len > 0)
                readpos += len;
        }

        // Read a string, irrespective of the encoding type (as long as it is some sort of string...)

        /// <summary>
        /// Read a string independant of the character set
        /// </summary>
        /// <returns>The string read</returns>
        public string GetString()
        {
            // len here holds the tag value, not a length.
            int len = ReadTag();
            string res = string.Empty;

            // Class 0 means only universal string types are accepted. Any other element returns an
            // empty string without moving readpos.
            var data = ReadTagRaw(len, 0);
            if (data == null || data.Length == 0)
                return res;

            switch ((Asn1Types)len) {
                case Asn1Types.UNIVERSALSTRING:
                    // UNIVERSALSTRING is decoded as little-endian UTF-16, not as 4-byte
                    // characters.
                    res = Encoding.Unicode.GetString(data);       // 16-bit unicode
                    break;
                case Asn1Types.BMPSTRING:
                    res = Encoding.GetEncoding("UTF-16BE").GetString(data);
                    break;
                case Asn1Types.NUMERICSTRING:
                case Asn1Types.PRINTABLESTRING:
                case Asn1Types.IA5STRING:
                case Asn1Types.GRAPHICSTRING:
                case Asn1Types.VISIBLESTRING:
                case Asn1Types.GENERALSTRING:
                    res = Encoding.ASCII.GetString(data);
                    break;
                case Asn1Types.TELETEXSTRING:
                case Asn1Types.VIDEOTEXSTRING:
                    res = Encoding.UTF8.GetString(data);
                    break;
                case Asn1Types.UTF8STRING:
                    res = Encoding.UTF8.GetString(data);
                    break;
            }
            return res;
        }
#region writing
        /// <summary>
        /// Write an integer to the stream
        /// </summary>
        /// <param name="value">integer value to write</param>
        public void Write(int value)
        {
            int len = 1;
            // Counts the bytes needed beyond the lowest one. For example, 0x1234 gives a length of
            // 2. The loop stops once the rest fits in one signed byte, so the sign bit is kept.
            for (int x = value; x < -128 || x > 127; x >>= 8)
                len++;

            WriteHeader(Asn1Types.Integer, len);
            while (--len >= 0)
                data[writepos++] = (byte)(value >> (8 * len));
        }

        /// <summary>
        /// Write a positive integer to the stream. (ie. 8 bit clear - with additional padding if needed)
        /// </summary>
        /// <param name="value">value to write</param>
        /// <param name="startIndex">starting element within the value array</param>
        /// <param name="length">length of the value to write (if -1, defaults to the entire array)</param>
        public void WritePositiveInt(byte[] value, int startIndex=0, int length = -1)
        {
            if (length == -1)
                length = value.Length;

            // A high first bit would make the INTEGER negative in DER, so a zero byte is put in
            // front and counted in the length. For example, 0x80 0x01 becomes 02 03 00 80 01.
            WriteHeader(Asn1Types.Integer, (value[startIndex] > 0x7F) ? length + 1 : length);
            if (value[startIndex] > 0x7F)
                data[writepos++] = 0;

            WriteRaw(value, startIndex, length);
        }

        /// <summary>
        /// Write a byte array to the stream as an integer
        /// </summary>
        /// <param name="value">value to write</param>
        public void WriteInt(byte[] value)
        {
            int len = value.Length;
            WriteHeader(Asn1Types.Integer, len);
            WriteRaw(value);
        }

        /// <summary>
        /// Write a Version to the stream
        /// </summary>
        /// <param name="value">version to write</param>
        public void WriteVersion(int value)
        {
            // value is not used: this always writes [0] { INTEGER 2 }, which is 3 bytes of
            // content.
            WriteHeader(Asn1Types.Version, 3);
            WriteHeader(Asn1Types.Integer, 1);
            WriteRaw(new byte[] { 0x02 });
        }

        /// <summary>
        /// Write a bool value to the stream
        /// </summary>
        /// <param name="value">value to write</param>
        public void WriteBool(bool value)
        {
            WriteHeader(Asn1Types.Bool, 1);
            // DER encodes TRUE as 0xFF.
            data[writepos++] = (byte)(value ? 0xFF : 0);
        }

        /// <summary>
        /// Write a bitstream to the data
        /// </summary>
        /// <param name="raw">data to bitstream to write</param>
        public void WriteBitstream(byte[] raw)
        {
            WriteHeader(Asn1Types.BitStream, raw.Length + 1);
            // The first content byte of a BIT STRING counts the unused bits in the last byte. This
            // is always 0, so raw is always a whole number of bytes.
            WriteRaw(new byte[] { 0x00 }, 0); // padding bits
            WriteRaw(raw, 0);
        }

        /// <summary>
        /// Write an octet string to the stream
        /// </summary>
        /// <param name="data">data to write</param>
        public void WriteOctetString(byte[] data)
        {
            WriteHeader(Asn1Types.OctetString, data.Length);
            WriteRaw(data, 0);
        }

        /// <summary>
        /// Write a choided data stream
        /// </summary>
        /// <param name="id">id of the choice</param>
        /// <param name="data">data to store in the choice</param>
        public void WriteChoice(int id, byte[] data)
        {
            // 128 sets the context-specific class, with id as the tag number. Only ids below 31
            // fit in this single tag byte.
            WriteHeader((Asn1Types)(128 | id), data.Length);
            WriteRaw(data, 0);
        }

        /// <summary>
        /// Write a byte array to the stream as a sequence
        /// </summary>
        /// <param name="raw">data to write</param>
        public void Write(byte[] raw)
        {
            WriteHeader(Asn1Types.Sequence, raw.Length);
            WriteRaw(raw, 0);
        }

        /// <summary>
        /// Write an Asn1Stream to the stream
        /// </summary>
        /// <param name="child">Asn1Stream to add</param>
        public void Write(Asn1Stream child)
        {
            // Only bytes 0..writepos of the child are copied, so the spare capacity in its buffer
            // is dropped.
            WriteHeader(Asn1Types.Sequence, child.writepos);
            WriteRaw(child.data, 0, child.writepos);
        }

        /// <summary>
        /// Write a date to the stream
        /// </summary>
        /// <param name="date">DateTime to write</param>
        public void Write(DateTime date)
        {
            WriteHeader(Asn1Types.UTCTime, 13);
            // Writes a 13-character UTCTime with the time fixed at midnight. The date is formatted
            // as given, with no conversion to UTC, even though the value ends in "Z".
            string res = date.ToString("yyMMdd000000Z");
            WriteRaw(Encoding.ASCII.GetBytes(res));
        }

        byte[] GetArrayFromOID(string oid)
        {
            if (oidDictionary == null)
                oidDictionary = new Dictionary<string, byte[]>();
            byte[] res;

            if (!oidDictionary.TryGetValue(oid, out res))
            {
                // A scratch buffer of fixed size; only count bytes are kept. Byte 1 is filled with
                // the length once the arcs have been encoded.
                byte[] data = new byte[1000];

                var split = oid.Split(new char[] { '.' });

                data[0] = (byte)Asn1Types.OID;
                // Arcs 0 and 1 go into a single byte. For example, "1.2" becomes 42.
                data[2] = (byte)(Convert.ToInt32(split[0]) * 40 + Convert.ToInt32(split[1]));

                int count = 3;

                for (int i = 2; i < split.Length; i++)
                {
                    UInt32 val = Convert.ToUInt32(split[i]);
                    if (val < 0x80)
                        data[count++] = (byte)val;
                    else
                    {
                        bool nonzero = false;
                        // Writes up to four 7-bit groups with the continuation bit, leaving out
                        // leading zero groups. For example, 840 gives 0x86 and then 0x48 as the
                        // final byte.
                        for (int w = 4; w > 0; w--)
                        {
                            uint bits = (val >> (w * 7)) & 127;
                            if (bits > 0) 
                                nonzero = true;
                            if (nonzero)
                                data[count++] = (byte)(0x80 | bits);
                        }
                        data[count++] = (byte)(val & 127);
                    }
                }
                // A short-form length byte only, so an encoded OID must fit in 127 bytes.
                data[1] = (byte)(count - 2);

                res = new byte[count];
                Array.Copy(data, res, count);
                // The cached array includes the tag and length, so it can be written as it is.
                oidDictionary[oid] = res;
            }
            return res;
        }

        /// <summary>
        /// Write an Oid to the data stream
        /// </summary>
        /// <param name="oid">oid to write</param>
        /// <param name="addNullSet">Add a null sequence to the oid before writing</param>
        /// <param name="asSequence">add the oid as a sequence</param>
        public void WriteOid(string oid, bool addNullSet = false, bool asSequence = false)
        {
            if (oidDictionary == null)
                oidDictionary = new Dictionary<string, byte[]>();

            var res = GetArrayFromOID(oid);

            if (addNullSet) {
                byte[] data = new byte[res.Length + 2];
                Array.Copy(res, data, res.Length);
                // Adds a NULL element (05 00) after the OID, the usual form for algorithm
                // parameters, and wraps both in a SEQUENCE.
                data[data.Length - 2] = (byte)Asn1Types.Null;
                data[data.Length - 1] = 0;
                Write(data);
                return;
            }
            
            if (asSequence) {
                Write(res);
                return;
            }
            
            // The OID has its own header already, so it is written raw.
            WriteRaw(res);
        }

        /// <summary>
        /// Write out a set of oids
        /// </summary>
        /// <param name="oids">oid set to write</param>
        public void WriteOid(string[] oids)
        {
            var dataList = new List<byte[]>();
            foreach(var item in oids )
                dataList.Add(GetArrayFromOID(item));

            var totalBytes = dataList.Sum(r => r.Length);

            var count = 0;
            var complete = new byte[totalBytes];
            foreach (var item in dataList)
            {
                Array.Copy(item, 0, complete, count, item.Length);
                count += item.Length;
            }

            // The concatenated OIDs are wrapped in one SEQUENCE.
            Write(complete);
        }
        #endregion

        #region array output/input

        /// <summary>
        /// Return everything in the stream as an array from 0 to write pos
        /// </summary>
        /// <returns></returns>
        public byte[] ToInnerArray()
        {
            byte[] data = new byte[writepos];
            Array.Copy(this.data, 0, data, 0, writepos);
            return data;
        }

        /// <summary>
        /// Return the wrapped data as an byte array, but with the whole stream within a sequence
        /// </summary>
        public byte[] ToArray()
        {
            // Room for the header is added on top; checkBuffer would grow the buffer anyway if the
            // estimate fell short.
            var copy = new Asn1Stream(writepos + 10);
            copy.Write(this);
            return copy.ToInnerArray();
        }

        #endregion

        #region test and read header
        /// <summary>
        /// Is the next element a particular asn1 tag?
        /// </summary>
        /// <param name="type">Asn1Type to check</param>
        /// <param name="asn1class">asn1 class to check</param>
        /// <returns>The element is found, the length of the entry, otherwise -1</returns>
        public int IsTag(int type, int asn1class)
        {
            return ReadHeader((Asn1Types)type, (Asn1Class)asn1class);
        }

        /// <summary>
        /// Read the header of the next element
        /// </summary>
        /// <returns>The element type of the next element</returns>
        public int ReadTag()
        {
            // Peeks at the tag without using it up; readpos is always restored before returning.
            if (readpos >= data.Length)
                return -1;

            int tagstart = readpos;

            int tag = data[readpos++];

            // Low bits all set (0x1F) mean the tag number follows in 7-bit groups.
            if ((tag & 0x1F) == 0x1F)     // tag is multibyte...
            {
                tag = 0;
                do              // read whole multibyte tag
                {
                    // The byte is read before the bounds check, so a tag cut off at the end of the
                    // data can throw here rather than return -1.
                    tag = (tag << 7) | data[readpos] & 0x7F;
                    if (readpos >= data.Length)
                    {
                        readpos = tagstart;
                        return -1;
                    }
                }
                while ((data[readpos++] & 0x80) != 0);
            }

            readpos = tagstart;
            return tag;
        }

        /// <summary>
        /// read header of next field. return the size
        /// 
        /// All Asn 1 fields look like: 
        ///     tag [length] [tagdata]
        ///     tag is a variable length integer
        ///     length is either ([lengthbytes] [length]) or ([length])
        ///     with length being less than 0x7f in the second case
        ///     
        ///     Data follows if length > 0
        /// </summary>
        /// <param name="type">element type to read the header of</param>
        /// <param name="asn1Class">element class to read the header of</param>
        /// <returns>The length of the tag, -1 if there is a mismatch</returns>
        internal int ReadHeader(Asn1Types type, Asn1Class asn1Class = Asn1Class.Universal)
        {
            if (readpos >= data.Length)
                return -1;

            int tagstart = readpos;
            int tag = data[readpos++];
            // Compares the class bits only, including the constructed bit 0x20 through the mask.
            if ((tag & 0xC0) != (int)asn1Class) {
                readpos = tagstart;
                return -1;
            }

            int mask = 0x3F;

            if ((tag & 0x1F) == 0x1F) { // @multibyte
                tag = 0;
                do {
                    tag = (tag << 7) | data[readpos] & 0x7F;            // mask off high bit
                    mask <<= 7;
                    mask |= 0x7F;             // progress mask
                    // On this path readpos is not reset to tagstart.
                    if (readpos >= data.Length)
                        return -1;
                } while ((data[readpos++] & 0x80) != 0);    // if high bit is set, more data
            }
            if ((tag & mask) != (int)type) {
                readpos = tagstart;
                return -1;
            }

            int len = data[readpos++];

            if ((len & 0x80) != 0) { // @longer length
                int bytes = len & 0x7f;
                // Lengths of more than 4 bytes, or length bytes that run past the data, are
                // rejected. These early returns leave readpos after the tag.
                if (bytes > 4 || readpos + bytes >= data.Length)
                    return -1;

                len = data[readpos++];

                // Big-endian: 82 01 00 gives 256.
                while (--bytes > 0)
                    len = (len << 8) | data[readpos++];        
            }
            // The length must fit in what is left of the whole array, not in a sub-stream's end. A
            // 4-byte length can overflow to a negative number and is caught here.
            if (len < 0 || len > data.Length - readpos)          
                return -1;

            return len;
        }

        
        /// <summary>
        /// write a header for a basic type and length
        /// 
        /// All Asn 1 fields look like: 
        ///     tag [length] [tagdata]
        ///     tag is a variable length integer
        ///     length is either ([lengthbytes] [length]) or ([length])
        ///     with length being less than 0x7f in the second case
        ///     
        ///     Data follows if length > 0
        /// </summary>
        /// <param name="type">element type to write</param>
        /// <param name="len">element length to write</param>
        void WriteHeader(Asn1Types type, int len)
        {
            int bytes = 0;
            // Long-form lengths support at most 2 bytes. Lengths above 65535 are cut short
            // silently.
            if (len > 127)
                bytes = 1;
            if (len > 255)
                bytes = 2;

            // Makes room for the tag, the length bytes and the content at once, so the following
            // raw write does not need to grow the buffer again.
            checkBuffer(2 + bytes + len);

            data[writepos++] = (byte)type;
            if (bytes == 0) {
                data[writepos++] = (byte)len;
            } else {
                data[writepos++] = (byte)(0x80 | bytes);       
                if (bytes > 1)
                    data[writepos++] = (byte)(len >> 8);     
                data[writepos++] = (byte)(len & 0xFF);        
            }
        }
        #endregion

        #region output

        /// <summary>
        /// Write raw data to the stream
        /// </summary>
        /// <param name="raw">data to write</param>
        /// <param name="offset">starting offset in the source to write</param>
        /// <param name="len">length of the data to write (-1 = default to whole length of source)</param>
        public void WriteRaw(byte[] raw, int offset = 0, int len = -1)
        {
            if (len == -1)
                len = raw.Length;

            checkBuffer(len);

            Array.Copy(raw, offset, data, writepos, len);
            writepos += len;
        }

        #endregion

        void checkBuffer(int len)
        {
            if (writepos + len > data.Length)                         //   @resize buffer
                Array.Resize(ref data, data.Length + 4 * len);
        }
    }
}
