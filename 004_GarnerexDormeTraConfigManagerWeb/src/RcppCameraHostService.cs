/*
 * Answers the web host's camera requests from the program's device tree. ResourcesHandler re-reads
 * the current device view on every lookup and searches it for a camera id, so each request sees
 * the tree as it is at that moment. RcppCameraHostService maps found cameras and groups to the
 * host's models. It forwards snapshot, stream, RTSP, RCP command and device image requests to the
 * camera's device on the camera's video line. An unknown camera yields null everywhere except the
 * RCP command, which throws. Cancellation tokens reach the device calls but not the tree lookups.
 */
using Ixdalin.Trs.WebApp.Host.Exceptions;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Iqsight.Config.Openface.Generated.Models;
using Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Garnerex.DormeTra.ConfigManager.WebAppsHost
{
    /// <summary>
    /// The camera API over the program's device tree: cameras come from the resource view, and
    /// requests go to the camera's device on the camera's video line.
    /// </summary>
    internal class RcppCameraHostService : ICameraHostService
    {
        /// <summary>
        /// Every method goes through this for the device tree and the host behaviour.
        /// </summary>
        private readonly IResourcesHandler m_resources;

        public RcppCameraHostService(IResourcesHandler resourcesHandler)
        {
            m_resources = resourcesHandler;
        }

        public async Task<Camera> GetCameraAsync(Guid cameraId, CancellationToken cancellationToken)
        {
            var camera = await m_resources.FindCamera(cameraId).ConfigureAwait(false);
            return camera == null ? null : ToModel(camera);
        }

        public async Task<List<CameraGroup>> GetGroupedCamerasAsync(CancellationToken cancellationToken)
        {
            var root = await m_resources.CurrentDeviceView().ConfigureAwait(false);
            // The whole tree comes back as a single root group holding the nested groups and
            // cameras; with no view, the list is empty.
            return root == null ? new List<CameraGroup>() : new List<CameraGroup> { ToModel(root) };
        }

        public async Task<byte[]> GetSnapshotAsync(Guid cameraId, int maxWidth, CancellationToken cancellationToken)
        {
            var camera = await m_resources.FindCamera(cameraId).ConfigureAwait(false);
            if (camera == null)
            {
                return null;
            }

            // The device's JPEG sizes are S (176), M (352), L (704) and XL pixels wide.
            string size = maxWidth <= 176 ? "S" : maxWidth <= 352 ? "M" : maxWidth <= 704 ? "L" : "XL";
            // The size code is picked from maxWidth with inclusive bounds: 176 gives "S", 400
            // gives "L", 705 gives "XL", and zero or a negative width gives "S".
            return await camera.Device.GetSnapshot(camera.VideoLine, size, cancellationToken).ConfigureAwait(false);
        }

        public async Task<IDisposable> GetStreamAsync(Guid cameraId, Func<byte[], Task> onRtpPacket, CancellationToken cancellationToken)
        {
            var camera = await m_resources.FindCamera(cameraId).ConfigureAwait(false);
            if (camera == null)
            {
                return null;
            }

            // The lambda hands each packet on to onRtpPacket, and the device's returned handle
            // goes to the caller unchanged.
            return await camera.Device.Stream(camera.VideoLine, packet => onRtpPacket(packet), cancellationToken).ConfigureAwait(false);
        }

        public async Task<WebSocket> GetRtspWebSocket(Guid cameraId, CancellationToken cancellationToken)
        {
            var camera = await m_resources.FindCamera(cameraId).ConfigureAwait(false);
            if (camera == null)
            {
                return null;
            }

            // The web socket comes straight from the device; this method does nothing more with
            // it.
            return await camera.Device.GetRtspWebSocket(camera.VideoLine, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Without a numeric descriptor the command addresses the camera's video line.
        /// </summary>
        public async Task<byte[]> SendRcpCommandAsync(Guid cameraId, uint opcode, int? num, Stream body, CancellationToken cancellationToken)
        {
            var camera = await m_resources.FindCamera(cameraId).ConfigureAwait(false);
            if (camera == null)
            {
                // Unlike the other lookups here, a missing camera is an error for commands rather
                // than a null result.
                throw new CameraNotFoundException(cameraId);
            }

            return await camera.Device.DoRcppRequest(opcode, num ?? camera.VideoLine, body, cancellationToken).ConfigureAwait(false);
        }

        public async Task<byte[]> GetDeviceImageAsync(Guid cameraId, CancellationToken cancellationToken)
        {
            var camera = await m_resources.FindCamera(cameraId).ConfigureAwait(false);
            if (camera == null)
            {
                return null;
            }

            // The image may be shared by several devices, so it is not disposed.
            var image = await camera.Device.GetDeviceImage(cancellationToken).ConfigureAwait(false);
            // A device without an image gives null, just like an unknown camera.
            if (image == null)
            {
                return null;
            }

            using (var ms = new MemoryStream())
            {
                // The result is always JPEG, whatever format the device image had.
                image.Save(ms, ImageFormat.Jpeg);
                // Only the memory stream is disposed; ToArray copies its written bytes out first.
                return ms.ToArray();
            }
        }

        public Task<HostInfo> GetHostInfoAsync(CancellationToken cancellationToken)
        {
            // Anything other than Multiple maps to Single. The value is ready at once, so a
            // completed task is returned.
            return Task.FromResult(new HostInfo
            {
                SelectionMode = m_resources.HostBehaviour.SelectionMode == Abstractions.SelectionMode.Multiple
                    ? Iqsight.Config.Openface.Generated.Models.SelectionMode.Multiple
                    : Iqsight.Config.Openface.Generated.Models.SelectionMode.Single
            });
        }

        /// <summary>
        /// IsSelected is copied as it stands at the moment of the call.
        /// </summary>
        private static Camera ToModel(ICamera camera) => new Camera
        {
            Id = camera.Id,
            GroupId = camera.GroupId,
            Name = camera.Name,
            VideoLine = camera.VideoLine,
            VirtualLine = camera.VirtualLine,
            IsSelected = camera.IsSelected
        };

        /// <summary>
        /// Subgroups map through this same method, so the model tree is exactly as deep as the
        /// device tree.
        /// </summary>
        private static CameraGroup ToModel(IGroup group) => new CameraGroup
        {
            Id = group.Id,
            Name = group.Name,
            Groups = group.Groups.Select(ToModel).ToList(),
            Cameras = group.Cameras.Select(ToModel).ToList()
        };
    }

    internal interface IResourcesHandler
    {
        IHostBehaviour HostBehaviour { get; }

        /// <summary>
        /// This may complete with null when there is no resource view.
        /// </summary>
        Task<IGroup> CurrentDeviceView();

        /// <summary>
        /// This completes with null when no camera in the current view has the id.
        /// </summary>
        Task<ICamera> FindCamera(Guid cameraId);
    }

    /// <summary>
    /// The program's resource view and host behaviour as the camera service reads them. Without a
    /// resource view there are no cameras.
    /// </summary>
    internal class ResourcesHandler : IResourcesHandler
    {
        /// <summary>
        /// This may be null, and then every lookup finds no camera.
        /// </summary>
        private readonly IResourceView m_resourceView;

        public ResourcesHandler(IResourceView resourceView, IHostBehaviour hostBehaviour)
        {
            m_resourceView = resourceView;
            HostBehaviour = hostBehaviour;
        }

        public IHostBehaviour HostBehaviour { get; }

        public Task<IGroup> CurrentDeviceView()
        {
            // Both a missing resource view and a null task from it become a task completed with
            // null.
            return m_resourceView?.CurrentDeviceView() ?? Task.FromResult<IGroup>(null);
        }

        public async Task<ICamera> FindCamera(Guid cameraId)
        {
            // Nothing is cached; each lookup fetches the view anew.
            return Find(await CurrentDeviceView().ConfigureAwait(false), cameraId);
        }

        private static ICamera Find(IGroup group, Guid cameraId)
        {
            if (group == null)
            {
                return null;
            }

            // The search is depth-first: a group's own cameras, then each subgroup in order.
            // Select is lazy, so the search stops at the first subgroup that finds the camera, and
            // with a duplicate id the first one met wins.
            return group.Cameras.FirstOrDefault(c => c.Id == cameraId)
                ?? group.Groups.Select(g => Find(g, cameraId)).FirstOrDefault(c => c != null);
        }
    }
}
