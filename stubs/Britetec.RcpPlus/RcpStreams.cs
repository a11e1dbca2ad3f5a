// Stand-in for the RCP+ client library (Britetec.RcpPlus): header, payload streams and callback.
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace Britetec.RcpPlus
{
    /// <summary>Called with the caller's state, the reply or message header and its payload.</summary>
    public delegate void RcpCallback(object state, RcpHeader hdr, RcpInputStream payload);

    /// <summary>Header fields of a reply or message, as they came from the peer (see RcpClient).</summary>
    public class RcpHeader
    {
        public OpCode opCode;
        public int action;
        public ushort num;
        public int status;

        public RcpHeader() { }
    }

    /// <summary>Payload of a reply or message, read big-endian from its start.</summary>
    public class RcpInputStream
    {
        private byte[] m_data = new byte[0];
        private int m_pos;
        private int m_status;
        private readonly ManualResetEvent m_done = new ManualResetEvent(false);

        public RcpInputStream() { }

        internal RcpInputStream(byte[] data)
        {
            m_data = data ?? new byte[0];
            m_done.Set();
        }

        /// <summary>Fills a stream handed to a synchronous sendRequest and wakes wait().</summary>
        internal void Fill(byte[] data, int status)
        {
            m_data = data ?? new byte[0];
            m_pos = 0;
            m_status = status;
            m_done.Set();
        }

        /// <summary>Blocks until the reply has arrived; an error reply or a time-out throws.</summary>
        public void wait()
        {
            m_done.WaitOne();
            if (m_status != 0)
                throw new IOException(string.Format("RCP+ request failed, status 0x{0:X}", m_status));
        }

        public int available() => m_data.Length - m_pos;

        public int read(byte[] buffer, int offset, int count)
        {
            count = Math.Min(count, available());
            Array.Copy(m_data, m_pos, buffer, offset, count);
            m_pos += count;
            return count;
        }

        private byte[] Take(int count)
        {
            if (available() < count)
                throw new EndOfStreamException("RCP+ payload too short");
            byte[] b = new byte[count];
            read(b, 0, count);
            return b;
        }

        public bool readFlag() => readOctet() != 0;

        public byte readOctet() => Take(1)[0];

        public ushort readUShort()
        {
            byte[] b = Take(2);
            return (ushort)(b[0] << 8 | b[1]);
        }

        public uint readULong()
        {
            byte[] b = Take(4);
            return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }

        public int readInt() => (int)readULong();

        /// <summary>Reads a NUL-terminated 8-bit string, or the rest of the payload.</summary>
        public string readString()
        {
            int end = Array.IndexOf(m_data, (byte)0, m_pos);
            int len = (end < 0 ? m_data.Length : end) - m_pos;
            string s = Encoding.UTF8.GetString(m_data, m_pos, len);
            m_pos += len + (end < 0 ? 0 : 1);
            return s;
        }

        /// <summary>Reads a UTF-16BE string up to a 0x0000 character, or the rest of the payload.</summary>
        public string readWString()
        {
            int len = 0;
            while (m_pos + len + 1 < m_data.Length && (m_data[m_pos + len] != 0 || m_data[m_pos + len + 1] != 0))
                len += 2;
            if (m_pos + len + 1 >= m_data.Length)
                len = m_data.Length - m_pos;
            string s = Encoding.BigEndianUnicode.GetString(m_data, m_pos, len & ~1);
            m_pos = Math.Min(m_data.Length, m_pos + len + 2);
            return s;
        }
    }

    /// <summary>Payload of a request, written big-endian.</summary>
    public class RcpOutputStream
    {
        private readonly MemoryStream m_data = new MemoryStream();

        public RcpOutputStream() { }

        internal byte[] ToArray() => m_data.ToArray();

        public void write(byte[] buffer, int offset, int count) => m_data.Write(buffer, offset, count);

        public void writeOctet(byte value) => m_data.WriteByte(value);

        public void writeUShort(ushort value)
        {
            writeOctet((byte)(value >> 8));
            writeOctet((byte)value);
        }

        public void writeULong(uint value)
        {
            writeUShort((ushort)(value >> 16));
            writeUShort((ushort)value);
        }

        public void writeInt(int value) => writeULong((uint)value);

        public void writeString(string value)
        {
            byte[] b = Encoding.UTF8.GetBytes(value ?? "");
            write(b, 0, b.Length);
            writeOctet(0);
        }

        public void writeWString(string value)
        {
            byte[] b = Encoding.BigEndianUnicode.GetBytes(value ?? "");
            write(b, 0, b.Length);
            writeUShort(0);
        }
    }

    public class RcpOctet : RcpOutputStream { public RcpOctet(byte value) { writeOctet(value); } }

    public class RcpUShort : RcpOutputStream { public RcpUShort(ushort value) { writeUShort(value); } }

    public class RcpInt : RcpOutputStream { public RcpInt(int value) { writeInt(value); } }

    public class RcpULong : RcpOutputStream { public RcpULong(uint value) { writeULong(value); } }

    public class RcpString : RcpOutputStream { public RcpString(string value) { writeString(value); } }

    public class RcpWString : RcpOutputStream { public RcpWString(string value) { writeWString(value); } }
}
