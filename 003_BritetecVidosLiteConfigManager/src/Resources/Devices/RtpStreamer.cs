/*
 * Streams VCA metadata from one camera over RCP+ and passes each payload to a caller-supplied
 * handler. The constructor creates the underlying streamer and subscribes the receive callback
 * before it connects the video with TCP and codec flags. It also registers a teardown on a
 * cancellation token linked to the caller's token. Either the caller's cancellation or Dispose
 * therefore unsubscribes, disconnects, and disposes the streamer. The connect callback only logs
 * whether the connection came online.
 */
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Utility;
using System;
using System.Threading;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    internal class RtpStreamer : IDisposable
    {
        /// <summary>
        /// Bit values that are OR-ed together and sent as the 16-bit connect flags. The largest
        /// value, 32768, still fits in a ushort.
        /// </summary>
        private enum Flags
        {
            Substitute = 1,
            Mpeg4 = 2,
            Mpeg2 = 4,
            Tcp = 8,
            Hdd = 16,
            ForceUnicast = 32,
            Vca = 64,
            H264 = 512,
            Jpeg = 1024,
            Request16BitAudio = 2048,
            AAC = 4096,
            H265 = 8192,
            HighPriority = 16384,
            RelativeCoderAdressing = 32768
        }


        private Action<byte[]> m_onData;

        private Britetec.RcpPlus.RtpStreamer m_streamer;

        private readonly CancellationTokenSource m_cts;

        private readonly CancellationToken m_cancellationToken;

        private long m_callbackID;

        private const int defaultTimeout = 5000;

        public RtpStreamer(ISubDevice camera, bool metadata, Action<byte[]> onData, CancellationToken cancellationToken)
        {
            m_onData = onData;
            // The linked source lets Dispose cancel locally without cancelling the caller's token.
            m_cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            m_cancellationToken = m_cts.Token;

            camera.URL.Use(u =>
            {
                m_streamer = new Britetec.RcpPlus.RtpStreamer(u, (UInt16)camera.ID);
            });

            // The callback is subscribed before connecting, so payloads that arrive early are not
            // missed.
            m_callbackID = m_streamer.subscribeReceiverCallback(RtpStreamerCallback, this, true);

            Flags flags = Flags.RelativeCoderAdressing | Flags.Tcp;
            // The result is 32768+8+512+4+2 = 33294. Requesting metadata adds 64, for 33358.
            flags |= Flags.H264 | Flags.Mpeg2 | Flags.Mpeg4;

            if (metadata)
                flags |= Flags.Vca;

            m_streamer.connectVideo(defaultTimeout, (ConnectFlags)(ushort)flags, 0, 0, ConnectChannels.VideoPrimary, ConnectCallback, this);

            // Runs once on cancellation. It tears down in order: it unsubscribes, disconnects the
            // video and then the connection, and disposes the streamer. Dispose cancels again,
            // which has no further effect.
            m_cancellationToken.Register(() =>
            {
                m_streamer.unsubscribeReceiverCallback(m_callbackID);
                m_streamer.disconnectVideo();
                m_streamer.disconnect();
                m_streamer.Dispose();
                Dispose();
            });
        }

        static byte[] s_empty = new byte[0];
        void RtpStreamerCallback(object @object, RtpPayloadType type, RcpInputStream payload)
        {
            if (m_cancellationToken.IsCancellationRequested)
                return;

            // Only VCA metadata is forwarded. Video payloads are dropped.
            if (type != RtpPayloadType.Vca)
                return;

            int len = payload.available();
            // An empty payload is reported as a video timeout and not forwarded.
            if (len == 0)
            {
                CmLog.Log(LoggingCategory.RTPStreaming, "Video timeout");
                return;
            }

            byte[] data = new byte[len];
            payload.read(data, 0, len);

            CmLog.Log(LoggingCategory.RTPStreaming, $"RAW Frame {len} bytes");

            m_onData?.Invoke(data);
        }

        void ConnectCallback(object @object, RcpHeader hdr, RcpInputStream payload)
        {
            int length = payload.available();

            // The reply must carry at least the four 4-byte integers read below.
            if (length < 16)
            {
                CmLog.Log(LoggingCategory.RTPStreaming, $"ConnectCallback invalid length: {length} bytes");
                return;
            }

            if (hdr.status == 0)
            {
                // The fields are read in sequence, so the client count comes from the fourth
                // integer.
                int port = payload.readInt();
                int changed = payload.readInt();
                int clientType = payload.readInt();
                int clients = payload.readInt();

                // Only a zero status with a non-zero client count counts as online. Every other
                // reply is logged as failed.
                if (clients != 0)
                {
                    CmLog.Log(LoggingCategory.RTPStreaming, "Connection Online");
                    return;
                }
            }

            CmLog.Log(LoggingCategory.RTPStreaming, "Connection Failed");
            return;
        }

        public void Dispose() => m_cts.Cancel();
    }
}
