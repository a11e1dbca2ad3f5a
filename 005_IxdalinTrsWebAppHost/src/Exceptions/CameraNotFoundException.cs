/*
 * The exception's message carries the camera id that no lookup found.
 */
using System;

namespace Ixdalin.Trs.WebApp.Host.Exceptions
{
    public class CameraNotFoundException : Exception
    {
        public CameraNotFoundException(Guid cameraId)
            : base($"Camera with id {cameraId} was not found")
        {
        }
    }
}
