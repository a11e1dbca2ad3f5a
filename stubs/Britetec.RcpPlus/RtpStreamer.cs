// Stand-in for the RCP+ client library (Britetec.RcpPlus): the media connection of one video line.
namespace Britetec.RcpPlus
{
    public delegate void RtpReceiverCallback(object state, RtpPayloadType type, RcpInputStream payload);

    public enum RtpPayloadType
    {
        Video = 0,
        Audio = 1,
        Vca = 2
    }

    public enum ConnectFlags : ushort
    {
    }

    public enum ConnectChannels
    {
        VideoPrimary = 1
    }

    /// <summary>
    /// Asks the device for a media connection (CONNECT_VIDEO) and hands the media it pushes as
    /// MEDIA_DATA messages (payload type octet, then the data) to the receiver callbacks.
    /// </summary>
    public class RtpStreamer : System.IDisposable
    {
        private readonly RcpClient m_client;
        private readonly ushort m_line;

        public RtpStreamer(string url, ushort line)
        {
            m_client = new RcpClient(url, (System.Net.NetworkCredential)null);
            m_line = line;
        }

        public long subscribeReceiverCallback(RtpReceiverCallback callback, object state, bool rawData)
        {
            return m_client.subscribeMessageCallback((o, hdr, payload) =>
            {
                if (hdr.num == m_line && payload.available() > 0)
                    callback(state, (RtpPayloadType)payload.readOctet(), payload);
            }, state, new[] { RcpPlusDef.MEDIA_DATA });
        }

        public void unsubscribeReceiverCallback(long id) => m_client.unsubscribeMessageCallback(id);

        public void connectVideo(int timeout, ConnectFlags flags, int param1, int param2, ConnectChannels channels, RcpCallback callback, object state)
        {
            var os = new RcpOutputStream();
            os.writeInt(timeout);
            os.writeInt((ushort)flags);
            os.writeInt(param1);
            os.writeInt(param2);
            os.writeInt((int)channels);
            m_client.sendRequest(timeout, RcpPlusDef.CONNECT_VIDEO, 0, m_line, os, callback, state);
        }

        public void disconnectVideo() => m_client.sendRequest(0, RcpPlusDef.DISCONNECT_VIDEO, 0, m_line, null, null);

        public void disconnect() => m_client.disconnect();

        public void Dispose() => m_client.disconnect();
    }
}
