using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions
{
    /// <summary>
    /// RCP+ tags the host reads from a device's value cache.
    /// </summary>
    public enum DevicePath : ushort
    {
        DeviceIdAsByteArray = 2850
    }

    /// <summary>
    /// What the host asks of one of the program's devices (or of one video line of it).
    /// </summary>
    public interface IDevice
    {
        string UuidHashBase { get; }

        T GetDeviceValue<T>(ushort tagCode, ushort numDescr);

        Task<byte[]> DoRcppRequest(uint opcode, int numericDescriptor, Stream body, CancellationToken cancellationToken = default);

        Task<byte[]> GetSnapshot(int line, string size, CancellationToken cancellationToken);

        Task<System.Drawing.Image> GetDeviceImage(CancellationToken cancellationToken);

        Task<IDisposable> Stream(int line, Action<byte[]> receiveFrame, CancellationToken cancellationToken);

        Task<WebSocket> GetRtspWebSocket(int line, CancellationToken cancellationToken);
    }
}
