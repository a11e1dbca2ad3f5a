/*
 * Reads and writes single bytes in a packed buffer. The buffer starts with a 4-byte stream count,
 * followed by one record per profile index. Each record has a 4-byte mode field and one 4-byte
 * field per stream, and only the last byte of each field is used.
 */
namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class VideoH264EncConfigBulk
    {
        private const int streamCountSize = 4;
        private const int modeSize = 4;
        private const int profileSize = 4;

        private const int leastSignificantByte = 3;

       

        public static bool GetItem(byte[] arr, int index, int stream, ref int mode, ref int profile)
        {
            if (arr == null || arr.Length < streamCountSize)
                return false;

            // With stream_count 2 a record is 12 bytes. Index 1 starts at 16, so mode is arr[19]
            // and stream 1's value is arr[27].
            int stream_count = arr[leastSignificantByte];
            int profileLength = streamCountSize + stream_count * profileSize;
            int offset = streamCountSize + profileLength * index;
            if (offset + profileLength > arr.Length)
                return false;
            offset += 3;

            mode = arr[offset];
            profile = arr[offset + 4 + stream * profileSize];
            return true;
        }

        public static void SetValue(ref byte[] arr, int profile, int stream, byte value)
        {
            if (arr == null)
                return;

            int stream_count = arr[leastSignificantByte];
            // A zero count is treated as two streams, so writes still land in the same positions
            // GetItem reads for a two-stream buffer.
            if (stream_count == 0)
                stream_count = 2;

            int profileLength = streamCountSize + stream_count * profileSize;
            int offset = streamCountSize + profileLength * profile;

            int pOffset = offset + streamCountSize + stream * profileSize + profileSize - 1;
            if (pOffset >= arr.Length)
                return;

            arr[pOffset] = value;
        }
    }
}
