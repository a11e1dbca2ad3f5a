using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Iqsight.Config.Openface.Generated.Models;

namespace Ixdalin.Trs.WebApp.Host.Interfaces
{
    /// <summary>
    /// The host program's cameras as the camera API serves them. A null result means that the
    /// camera is not known.
    /// </summary>
    public interface ICameraHostService
    {
        Task<Camera> GetCameraAsync(Guid cameraId, CancellationToken cancellationToken);

        Task<List<CameraGroup>> GetGroupedCamerasAsync(CancellationToken cancellationToken);

        Task<byte[]> GetSnapshotAsync(Guid cameraId, int maxWidth, CancellationToken cancellationToken);

        Task<IDisposable> GetStreamAsync(Guid cameraId, Func<byte[], Task> onRtpPacket, CancellationToken cancellationToken);

        Task<WebSocket> GetRtspWebSocket(Guid cameraId, CancellationToken cancellationToken);

        /// <summary>
        /// Throws CameraNotFoundException for an unknown camera and InvalidOperationException when
        /// the camera cannot take the command.
        /// </summary>
        Task<byte[]> SendRcpCommandAsync(Guid cameraId, uint opcode, int? num, Stream body, CancellationToken cancellationToken);

        Task<byte[]> GetDeviceImageAsync(Guid cameraId, CancellationToken cancellationToken);

        Task<HostInfo> GetHostInfoAsync(CancellationToken cancellationToken);
    }
}
