using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Britetec.VidosLite.ConfigManager.Net
{
    /// <summary>
    /// One message over a local named pipe: the listening side waits for a writer and reads its
    /// text; WriteToNamedPipe is the writing side, used by a second start of the program to hand
    /// the sign-in redirect to the running one.
    /// </summary>
    public class NamedPipe : IDisposable
    {
        private const int ConnectTimeoutMs = 5000;

        public class PipeResponse
        {
            public string Message { get; set; }
            public string Error { get; set; }
        }

        private readonly string m_name;
        private readonly CancellationToken m_token;
        private NamedPipeServerStream m_server;

        public NamedPipe(string name, CancellationToken token)
        {
            m_name = name;
            m_token = token;
        }

        /// <summary>
        /// Waits for the next writer and returns the text it sent. Cancelling the token ends the
        /// wait with an OperationCanceledException.
        /// </summary>
        public async Task<PipeResponse> Start()
        {
            m_server?.Dispose();
            m_server = new NamedPipeServerStream(m_name, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            await m_server.WaitForConnectionAsync(m_token).ConfigureAwait(false);
            using (var reader = new StreamReader(m_server, Encoding.UTF8, false, 1024, true))
            {
                string message = await reader.ReadToEndAsync().ConfigureAwait(false);
                m_server.Disconnect();
                return new PipeResponse { Message = message };
            }
        }

        public static void WriteToNamedPipe(string message, string pipeName)
        {
            using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
            {
                client.Connect(ConnectTimeoutMs);
                byte[] data = Encoding.UTF8.GetBytes(message);
                client.Write(data, 0, data.Length);
                client.Flush();
            }
        }

        public void Dispose()
        {
            m_server?.Dispose();
            m_server = null;
        }
    }
}
