/*
 * Declares an input-stream contract offering a buffered byte read, typed single-value reads, two
 * string reads and an available count.
 */
namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public interface IRTRcpInputStream
    {
        int read(byte[] buffer, int index, int count);

        byte readOctet();

        bool readFlag();

        ushort readUShort();

        ulong readULong();

        int readInt();

        string readWString();

        string readString();

        int available();
    }
}
