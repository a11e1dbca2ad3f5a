/*
 * Reads and writes DER-encoded ASN.1 in one growable byte buffer. ReadPos walks forward through
 * elements and WritePos marks where new bytes are appended. Each typed reader goes through
 * ReadHeader, which checks the tag class and type, parses the length and leaves ReadPos on the
 * content; when the class or type does not match, it rewinds and returns -1 so an optional element
 * can be tried as another type. Each writer goes through WriteHeader, which reserves room for
 * header and content with CheckBuffer before emitting tag and length. Nested structures are built
 * bottom-up: a child stream is filled, then Write(child) or ToArray wraps its bytes in a SEQUENCE
 * header, and OIDs are encoded once per dotted string and cached in a static dictionary.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Asn1;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Garnerex.DormeTra.ConfigManager.Shared.Certificates.Asn1
{
    public class Asn1Stream
    {
        /// <summary>
        /// Backing buffer. Written content is [0, WritePos), and reads walk from ReadPos toward
        /// WritePos. A stream made by the array constructor or by ReadSequence shares its caller's
        /// array rather than a copy.
        /// </summary>
        private byte[] m_data;

        /// <summary>
        /// Encoded OID elements (tag, length and content) keyed by dotted string. The dictionary is
        /// created on first use and kept for the process lifetime, and the arrays handed out are
        /// the cached instances themselves.
        /// </summary>
        private static Dictionary<string, byte[]> s_oidDictionary;

        public Asn1Stream() : this(0) { }

        /// <summary>
        /// Starts with a zero-filled buffer of the given capacity. The buffer grows on demand, so
        /// the size is only a starting point.
        /// </summary>
        public Asn1Stream(int size)
        {
            this.m_data = new byte[ size ];
            this.ReadPos = this.WritePos = 0;
        }

        /// <summary>
        /// Wraps the array without copying and reads from start. The end, or the array length when
        /// end is negative, becomes WritePos, which IsEof treats as the end of input.
        /// </summary>
        public Asn1Stream(byte[] _data, int start = 0, int end = -1)
        {
            this.m_data = _data;
            this.ReadPos = start;
            this.WritePos = end >= 0 ? end : this.m_data.Length;
        }

        /// <summary>
        /// True for a null or zero-length buffer, which is what ReadSequence returns when no
        /// SEQUENCE is found. It does not look at the positions.
        /// </summary>
        public bool Empty
        {
            get => this.m_data == null || this.m_data.Length == 0;
        }

        public int ReadPos
        {
            get;
            private set;
        }

        public int WritePos
        {
            get;
            private set;
        }

        /// <summary>
        /// Compares against the end given to the constructor, so a child stream from ReadSequence
        /// stops at the end of its own sequence.
        /// </summary>
        public bool IsEof => this.ReadPos >= this.WritePos;

        /// <summary>
        /// Reads a universal INTEGER as big-endian bytes. A one-byte content is returned as 0..255
        /// without sign extension. Longer contents are shifted in a byte at a time, so 0x01 0x2C
        /// gives 300, and content over four bytes loses its high bytes to int overflow. A missing
        /// INTEGER or an empty one yields _default.
        /// </summary>
        public int ReadInt(int _default = -1)
        {
            int value = _default;
            int len = this.ReadHeader( Asn1Types.Integer );
            if ( len == 1 )
            {
                return this.m_data[ this.ReadPos++ ];
            }
            if ( len > 0 )
            {
                value = 0;
                while ( --len >= 0 )
                {
                    value = (value << 8) | this.m_data[ this.ReadPos++ ];
                }
            }
            return value;
        }

        /// <summary>
        /// Reads the context-specific 0xA0 element and returns the INTEGER inside it, or 0 when
        /// the element is missing.
        /// </summary>
        public int ReadVersion()
        {
            int value = 0;
            // Version is 0xA0, so ReadTagRaw(int) splits it into type 0x20 and class 0x80. That
            // matches a context-specific constructed tag number 0, and the inner bytes are then
            // parsed as a separate stream.
            var content = this.ReadTagRaw( (int) Asn1Types.Version );
            if ( content != null )
            {
                value = new Asn1Stream( content ).ReadInt( 0 );
            }
            return value;
        }

        /// <summary>
        /// Returns a child stream over the SEQUENCE content that shares this buffer. It moves this
        /// stream past the whole SEQUENCE so the next sibling can be read. With no SEQUENCE at
        /// ReadPos, it returns an empty stream whose IsEof is already true.
        /// </summary>
        public Asn1Stream ReadSequence()
        {
            int len = this.ReadHeader( Asn1Types.Sequence );
            if ( len < 0 )
            {
                return new Asn1Stream();
            }
            var start = this.ReadPos;
            this.ReadPos += len;
            return new Asn1Stream( this.m_data, start, start + len );
        }

        /// <summary>
        /// Returns the dotted form of the next OID and advances past it, or an empty string when
        /// the next element is not an OID.
        /// </summary>
        public string ReadOID()
        {
            var len = this.ReadHeader( Asn1Types.Oid );
            if ( len < 0 )
            {
                return string.Empty;
            }
            var start = this.ReadPos;
            this.ReadPos += len;

            return this.GetOID( this.m_data, start, start + len );
        }

        private string GetOID(byte[] data, int start, int end)
        {
            var bytes = data.Skip( start ).Take( end - start ).ToArray();
            return this.OidByteArrayToString( bytes );
        }

        /// <summary>
        /// Decodes OID content bytes. The first byte packs the first two arcs as first*40+second,
        /// and any byte of 80 or more falls under arc 2, e.g. 0x2A gives 1.2 and 0x78 gives 2.40.
        /// Later arcs are base-128, with the top bit set on every byte but the last of each arc, so
        /// 0x86 0x48 gives 6*128+72 = 840. The array must hold at least one byte, since data[0] is
        /// read unconditionally.
        /// </summary>
        public string OidByteArrayToString(byte[] data)
        {
            var builder = new StringBuilder();
            byte first = (byte) (data[ 0 ] / 40);
            byte second = (byte) (data[ 0 ] % 40);
            if ( first > 2 )
            {
                second += (byte) ((first - 2) * 40);
                first = 2;
            }

            // Initial fields
            builder.Append( string.Format( "{0}.{1}", first, second ) );
            long n = 0;
            for ( var i = 1; i < data.Length; i++ )
            {
                n = (n << 7) | (byte) (data[ i ] & 127);
                if ( (data[ i ] & 0x80) != 0x80 )
                {
                    builder.Append( "." );
                    builder.Append( n );
                    n = 0;
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Copies out the content bytes of a universal SEQUENCE, without its header. Returns null
        /// when the next element is not a SEQUENCE.
        /// </summary>
        public byte[] ReadSequenceRaw()
        {
            return this.ReadTagRaw( (int) Asn1Types.Sequence, (int) Asn1Class.Universal );
        }

        /// <summary>
        /// Splits a one-byte tag into its low six bits (number plus constructed bit) and its top
        /// two class bits, e.g. 0xA0 becomes 0x20 and 0x80.
        /// </summary>
        public byte[] ReadTagRaw(int tag)
        {
            return this.ReadTagRaw( tag & 0x3F, tag & 0xC0 );
        }

        /// <summary>
        /// Copies the matching element's content into a new array and advances past it. Returns
        /// null when the header does not match, so callers test for null to handle an optional
        /// element.
        /// </summary>
        public byte[] ReadTagRaw(int tag, int asn1Class)
        {
            var len = this.IsTag( tag, asn1Class );
            if ( len < 0 )
            {
                return default;
            }
            var data = new byte[ len ];
            Array.Copy( this.m_data, this.ReadPos, data, 0, len );
            this.ReadPos += len;
            return data;
        }

        /// <summary>
        /// Returns the whole SEQUENCE element, header included, as a new array. ReadPos is saved
        /// before the header so the copy starts at the tag.
        /// </summary>
        public byte[] ReadOuterSequence()
        {
            var start = this.ReadPos;
            var len = this.ReadHeader( Asn1Types.Sequence );
            if ( len < 0 )
            {
                return default;
            }
            // ReadHeader has moved ReadPos past the header, so ReadPos - start is the header size.
            // For 30 82 01 00 that is 4, which with a 256-byte body gives 260.
            var totLen = len + this.ReadPos - start;
            var data = new byte[ totLen ];
            Array.Copy( this.m_data, start, data, 0, totLen );
            this.ReadPos += len;
            return data;
        }

        /// <summary>
        /// Skips one element with any one-byte tag. ReadTag only peeks; the peeked tag is then
        /// split into type and class so ReadHeader accepts it. A zero-length element still has its
        /// header consumed.
        /// </summary>
        public void SkipAny()
        {
            var tag = this.ReadTag();
            var len = this.ReadHeader( (Asn1Types) (tag & 0x3F), (Asn1Class) (tag & 0xC0) );
            if ( len > 0 )
            {
                this.ReadPos += len;
            }
        }

        /// <summary>
        /// Skips the next element only if it is a universal element of the given type. If it does
        /// not match, ReadPos is left where it was.
        /// </summary>
        public void Skip(Asn1Types type)
        {
            var len = this.ReadHeader( type );
            if ( len > 0 )
            {
                this.ReadPos += len;
            }
        }

        /// <summary>
        /// Reads the next universal element and decodes it as text according to its tag. The tag is
        /// peeked first so the same value can serve as the expected type. An element of another
        /// class yields an empty string with nothing consumed. A universal element whose tag is not
        /// listed below is consumed but also yields an empty string.
        /// </summary>
        public string GetString()
        {
            var tag = this.ReadTag();
            var sret = string.Empty;
            var data = this.ReadTagRaw( tag, 0 );
            if ( data == null || data.Length == 0 )
            {
                return sret;
            }
            switch ( (Asn1Types) tag )
            {
                case Asn1Types.UniversalString:
                    sret = Encoding.Unicode.GetString( data );
                    break;

                case Asn1Types.BmpString:
                    // BMPString content is two bytes per character, high byte first.
                    sret = Encoding.GetEncoding( "UTF-16BE" ).GetString( data );
                    break;

                case Asn1Types.NumericString:
                case Asn1Types.PrintableString:
                case Asn1Types.Ia5String:
                case Asn1Types.GraphicString:
                case Asn1Types.VisibleString:
                case Asn1Types.GeneralString:
                    sret = Encoding.ASCII.GetString( data );
                    break;

                case Asn1Types.TeletexString:
                case Asn1Types.VideotexString:
                    sret = Encoding.UTF8.GetString( data );
                    break;

                case Asn1Types.Utf8String:
                    sret = Encoding.UTF8.GetString( data );
                    break;
            }
            return sret;
        }

        /// <summary>
        /// Writes a signed INTEGER in the fewest two's-complement bytes, most significant first.
        /// For example, -129 needs two bytes, 0xFF 0x7F, because the arithmetic shift keeps the
        /// sign.
        /// </summary>
        public void Write(int value)
        {
            int len = 1;
            // Counts bytes until the rest fits in one signed byte, e.g. 300 needs 2 bytes (0x01
            // 0x2C) and 128 needs 2 bytes (0x00 0x80).
            for ( int x = value; x > 127 || x < -128; x = x >> 8, ++len )
            {
            }
            this.WriteHeader( Asn1Types.Integer, len );

            // Emits the bytes from the highest shift down. The byte cast keeps only the low eight
            // bits of each shifted value.
            while ( --len >= 0 )
            {
                this.m_data[ this.WritePos++ ] = (byte) (value >> (8 * len));
            }
        }

        /// <summary>
        /// Writes unsigned big-endian bytes as an INTEGER that reads back non-negative. When the
        /// first byte has its top bit set, a 0x00 is put in front and counted in the length, e.g.
        /// 0x80 0x01 becomes 02 03 00 80 01.
        /// </summary>
        public void WritePositiveInt(byte[] value, int startIndex = 0, int length = -1)
        {
            if ( length == -1 )
            {
                length = value.Length;
            }
            this.WriteHeader( Asn1Types.Integer, value[ startIndex ] > 127 ? (length + 1) : length );
            if ( value[ startIndex ] > 127 )
            {
                // There is no CheckBuffer here because WriteHeader already reserved room for the
                // header and for a length that counts this byte.
                this.m_data[ this.WritePos++ ] = 0;
            }
            this.WriteRaw( value, startIndex, length );
        }

        /// <summary>
        /// Writes the bytes as INTEGER content as they are, with no padding byte, so a first byte
        /// of 0x80 or more reads back as negative.
        /// </summary>
        public void WriteInt(byte[] value)
        {
            var length = value.Length;
            this.WriteHeader( Asn1Types.Integer, length );
            this.WriteRaw( value );
        }

        /// <summary>
        /// Writes the context-specific [0] wrapper around a one-byte INTEGER. The outer length 3
        /// covers the inner tag, the inner length and one content byte.
        /// </summary>
        public void WriteVersion(int value)
        {
            this.WriteHeader( Asn1Types.Version, 3 );
            this.WriteHeader( Asn1Types.Integer, 1 );
            this.WriteRaw( new byte[] { 2 } );
        }

        /// <summary>
        /// DER encodes TRUE as 0xFF and FALSE as 0x00.
        /// </summary>
        public void WriteBool(bool value)
        {
            this.WriteHeader( Asn1Types.Bool, 1 );
            this.m_data[ this.WritePos++ ] = (byte) (value ? 0xFF : 0x00);
        }

        /// <summary>
        /// Writes a BIT STRING whose first content byte, written as zero, counts the unused bits in
        /// the last byte, so the length is raw.Length + 1.
        /// </summary>
        public void WriteBitStream(byte[] raw)
        {
            this.WriteHeader( Asn1Types.BitStream, raw.Length + 1 );
            this.WriteRaw( new byte[ 1 ] );
            this.WriteRaw( raw );
        }

        public void WriteOctetString(byte[] data)
        {
            this.WriteHeader( Asn1Types.OctetString, data.Length );
            this.WriteRaw( data );
        }

        /// <summary>
        /// Writes a primitive context-specific tag [id], e.g. id 2 gives tag byte 0x82.
        /// </summary>
        public void WriteChoice(int id, byte[] data)
        {
            this.WriteHeader( (Asn1Types) (0x80 | id), data.Length );
            this.WriteRaw( data );
        }

        /// <summary>
        /// Wraps already-encoded bytes in one SEQUENCE header and adds no inner tags.
        /// </summary>
        public void Write(byte[] raw)
        {
            this.WriteHeader( Asn1Types.Sequence, raw.Length );
            this.WriteRaw( raw );
        }

        /// <summary>
        /// Embeds the child's written bytes, from offset 0 up to its WritePos, as SEQUENCE content.
        /// The child's ReadPos plays no part.
        /// </summary>
        public void Write(Asn1Stream child)
        {
            this.WriteHeader( Asn1Types.Sequence, child.WritePos );
            this.WriteRaw( child.m_data, 0, child.WritePos );
        }

        /// <summary>
        /// Writes a UTCTime of exactly 13 characters. The time of day is always written as 000000
        /// and Z is appended whatever the DateTime's Kind, so only the date survives.
        /// </summary>
        public void Write(System.DateTime date)
        {
            this.WriteHeader( Asn1Types.UtcTime, 13 );
            var s = date.ToString( "yyMMdd000000Z" );
            this.WriteRaw( Encoding.ASCII.GetBytes( s ) );
        }

        /// <summary>
        /// Splits the signature into equal halves r and s, writes each as a positive INTEGER, then
        /// wraps them, as a SEQUENCE, in a BIT STRING. Prior content of this stream is left as it
        /// is.
        /// </summary>
        public void WriteECSignature(byte[] signature)
        {
            // Each half holds one value at full width, e.g. a 64-byte signature gives two 32-byte
            // values. inner.ToArray supplies the SEQUENCE header.
            var length = signature.Length / 2;
            var inner = new Asn1Stream();
            inner.WritePositiveInt( signature, 0, length );
            inner.WritePositiveInt( signature, length, length );
            this.WriteBitStream( inner.ToArray() );
        }

        /// <summary>
        /// Builds the complete OID element: tag 0x06 at index 0, a one-byte length filled in at
        /// index 1 once known, then the first two arcs packed as first*40+second at index 2. Each
        /// later arc is written base-128, most significant group first, with 0x80 set on all but
        /// its last byte. For 840 the loop skips the zero groups at shifts 28, 21 and 14, writes
        /// 0x86, then 0x48.
        /// </summary>
        private static byte[] GetArrayFromOID(string oid)
        {
            if ( s_oidDictionary == null )
            {
                s_oidDictionary = new Dictionary<string, byte[]>();
            }

            if ( !s_oidDictionary.TryGetValue( oid, out var result ) )
            {
                // Scratch space; only the first len bytes are copied into the cached result.
                var raw = new byte[ 1000 ];
                var values = oid.Split( '.' );
                raw[ 0 ] = (byte) Asn1Types.Oid;
                raw[ 2 ] = (byte) (Convert.ToInt32( values[ 0 ] ) * 40 + Convert.ToInt32( values[ 1 ] ));
                var len = 3;
                for ( var x = 2; x < values.Length; x++ )
                {
                    var v = Convert.ToUInt32( values[ x ] );
                    if ( v < 128 )
                    {
                        raw[ len++ ] = (byte) v;
                    }
                    else
                    {
                        var doit = false;
                        for ( var i = 4; i > 0; i-- )
                        {
                            var octet = (v >> i * 7) & 0x7F;
                            if ( octet > 0 )
                            {
                                doit = true;
                            }

                            if ( doit )
                            {
                                raw[ len++ ] = (byte) (0x80 | octet);
                            }
                        }
                        raw[ len++ ] = (byte) (v & 0x7F);
                    }
                }
                raw[ 1 ] = (byte) (len - 2);
                result = new byte[ len ];
                Array.Copy( raw, result, len );
                s_oidDictionary[ oid ] = result;
            }
            return result;
        }

        public void WriteOid(string oid, bool addNullSet = false, bool asSequence = false)
        {
            if ( s_oidDictionary == null )
            {
                s_oidDictionary = new Dictionary<string, byte[]>();
            }
            var result = GetArrayFromOID( oid );

            // With addNullSet the result is SEQUENCE { OID, NULL }, the NULL being the bytes 05 00
            // after the OID, and this flag takes precedence over asSequence. The cached array is
            // copied rather than extended because it is shared.
            if ( addNullSet )
            {
                var rawWithNull = new byte[
                    result.Length
                    + 2 ];
                Array.Copy( result, rawWithNull, result.Length );
                rawWithNull[ rawWithNull.Length - 2 ] = 5;
                rawWithNull[ rawWithNull.Length - 1 ] = 0;
                this.Write( rawWithNull );
            }
            else if ( asSequence )
            {
                // A SEQUENCE holding only the OID.
                this.Write( result );
            }
            else
            {
                // A bare OID element with no wrapper, for callers that add their own structure.
                this.WriteRaw( result );
            }
        }

        /// <summary>
        /// Encodes each OID and places all of them, in order, in one SEQUENCE, so two OIDs give
        /// SEQUENCE { OID, OID }. An empty array gives an empty SEQUENCE, 30 00.
        /// </summary>
        public void WriteOid(string[] oids)
        {
            var oidsBytes = new List<byte[]>();
            foreach ( var oid in oids )
            {
                oidsBytes.Add( GetArrayFromOID( oid ) );
            }
            var accLength = oidsBytes.Sum( r => r.Length );
            var offset = 0;
            var raw = new byte[ accLength ];
            foreach ( var rawInner in oidsBytes )
            {
                Array.Copy( rawInner, 0, raw, offset, rawInner.Length );
                offset += rawInner.Length;
            }
            this.Write( raw );
        }

        /// <summary>
        /// Returns a copy of everything written so far, without an outer header.
        /// </summary>
        public byte[] ToInnerArray()
        {
            var raw = new byte[ this.WritePos ];
            Array.Copy( this.m_data, 0, raw, 0, this.WritePos );
            return raw;
        }

        /// <summary>
        /// Returns the same bytes wrapped in an outer SEQUENCE header. The extra 10 bytes of
        /// starting capacity cover the header, which is at most 4 bytes here; CheckBuffer would
        /// grow the buffer anyway.
        /// </summary>
        public byte[] ToArray()
        {
            var stream = new Asn1Stream( this.WritePos + 10 );
            stream.Write( this );
            return stream.ToInnerArray();
        }

        /// <summary>
        /// Returns the content length of a matching element, not a bool, and on a match leaves
        /// ReadPos at the content. -1 means no match.
        /// </summary>
        public int IsTag(int type, int asn1class)
        {
            return this.ReadHeader( (Asn1Types) type, (Asn1Class) asn1class );
        }

        /// <summary>
        /// Peeks the next tag without consuming it, since ReadPos is restored before returning. A
        /// one-byte tag comes back whole, with its class and constructed bits. A long-form tag (low
        /// five bits all set) comes back as the number assembled from its following base-128 bytes,
        /// without the class bits. Returns -1 at the end of the buffer.
        /// </summary>
        public int ReadTag()
        {
            if ( this.ReadPos >= this.m_data.Length )
            {
                return -1;
            }
            var pos = this.ReadPos;

            int tag = this.m_data[ this.ReadPos++ ];
            if ( (tag & 0x1F) == 0x1F )
            {
                tag = 0;
                do
                {
                    tag = (tag << 7) | (this.m_data[ this.ReadPos ] & 0x7F);
                    if ( this.ReadPos >= this.m_data.Length )
                    {
                        this.ReadPos = pos;
                        return -1;
                    }
                }
                while ( (this.m_data[ this.ReadPos++ ] & 0x80) != 0 );
            }
            this.ReadPos = pos;
            return tag;
        }

        /**
         * Read the tag and the length to an object
         * ASN1.2 http://www.itu.int/ITU-T/studygroups/com17/languages/X.690-0207.pdf
         * 
         * @return size of the object, -1 on any error
         */
        internal int ReadHeader(Asn1Types type, Asn1Class asn1Class = Asn1Class.Universal)
        {
            // On success ReadPos is left at the first content byte. The type is compared after
            // masking off the class bits with 0x3F, so a universal SEQUENCE passes as 0x30 with
            // its constructed bit. Long-form tags widen the mask by seven bits per tag byte.
            if ( this.ReadPos >= this.m_data.Length )
            {
                return -1;
            }

            var pos = this.ReadPos;
            int tag = this.m_data[ this.ReadPos++ ];
            if ( (tag & 0xC0) != (int) asn1Class )
            {
                this.ReadPos = pos;
                return -1;
            }
            int mask = 0x3F;
            if ( (tag & 0x1F) == 0x1F )
            { // long tag format!
                tag = 0;
                do
                {
                    tag = (tag << 7) | (this.m_data[ this.ReadPos ] & 0x7F);
                    mask = (mask << 7) | 0x7F;
                    if ( this.ReadPos >= this.m_data.Length )
                    {
                        return -1;
                    }
                }
                while ( (this.m_data[ this.ReadPos++ ] & 0x80) != 0 );
            }

            if ( (tag & mask) != (int) type )
            {
                this.ReadPos = pos;
                return -1;
            }
            int len = this.m_data[ this.ReadPos++ ];
            if ( (len & 0x80) != 0 )
            { // long len format
                // In long form, the low seven bits give how many length bytes follow, read
                // big-endian, e.g. 0x82 0x01 0x00 is 256.
                var count = len & 0x7F;
                if ( this.ReadPos + count >= this.m_data.Length )
                {
                    return -1;
                }
                len = this.m_data[ this.ReadPos++ ];
                while ( --count > 0 )
                {
                    len = (len << 8) | this.m_data[ this.ReadPos++ ];
                }
            }
            // Rejects a length that runs past the end of the backing array.
            if ( (this.ReadPos + len) > this.m_data.Length )
            {
                return -1;
            }
            return len;
        }

        /// <summary>
        /// Uses the short form for lengths up to 127, otherwise 0x81 plus one byte up to 255, or
        /// 0x82 plus two bytes. For example, 200 gives 0x81 0xC8 and 300 gives 0x82 0x01 0x2C. Only
        /// the low byte of type is written.
        /// </summary>
        private void WriteHeader(Asn1Types type, int len)
        {
            int lenb = 0;
            if ( len > 127 )
            {
                lenb = 1;
            }
            if ( len > 255 )
            {
                lenb = 2;
            }

            // Reserves header and content together so callers may write content bytes directly
            // after the header.
            this.CheckBuffer( 2 + lenb + len );
            this.m_data[ this.WritePos++ ] = (byte) type;
            if ( lenb == 0 )
            {
                this.m_data[ this.WritePos++ ] = (byte) len;
            }
            else
            {
                this.m_data[ this.WritePos++ ] = (byte) (0x80 | lenb);
                if ( lenb > 1 )
                {
                    this.m_data[ this.WritePos++ ] = (byte) (len >> 8);
                }
                this.m_data[ this.WritePos++ ] = (byte) (len & 0xFF);
            }
        }

        public void WriteRaw(byte[] raw, int offset = 0, int len = -1)
        {
            if ( len == -1 )
            {
                len = raw.Length;
            }

            this.CheckBuffer( len );
            Array.Copy( raw, offset, this.m_data, this.WritePos, len );
            this.WritePos += len;
        }

        /// <summary>
        /// Grows the array by four times the requested size, which covers the request from any
        /// WritePos up to the current length. Array.Resize keeps the existing bytes.
        /// </summary>
        private void CheckBuffer(int len)
        {
            if ( (this.WritePos + len) > this.m_data.Length )
            {
                Array.Resize( ref this.m_data, this.m_data.Length + (4 * len) );
            }
        }
    }
}
