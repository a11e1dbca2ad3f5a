using System;
using System.Threading;

namespace Britetec.VidosLite.ConfigManager.Net
{
    /// <summary>
    /// Timeout of one request that data still flowing pushes back: its token is cancelled when
    /// the caller's token is, or when no ResetTimeout came for the whole timeout. ResponseSend
    /// marks that the caller has had its answer.
    /// </summary>
    public class TimeoutProtection : ITimeoutReset, IDisposable
    {
        private readonly CancellationTokenSource m_cts;
        private readonly TimeSpan m_timeout;

        public TimeoutProtection(TimeSpan timeout, CancellationToken token, AdvHttpClient.Response callback, AdvHttpClientResponse response)
        {
            m_timeout = timeout;
            m_cts = CancellationTokenSource.CreateLinkedTokenSource(token);
            ResetTimeout();
        }

        public bool ResponseSend { get; set; }

        public CancellationToken GetCancellationToken()
        {
            return m_cts.Token;
        }

        public void Dispose()
        {
            m_cts.Dispose();
        }

        public void ResetTimeout()
        {
            if (m_timeout > TimeSpan.Zero && m_timeout != Timeout.InfiniteTimeSpan && !m_cts.IsCancellationRequested)
                m_cts.CancelAfter(m_timeout);
        }
    }
}
