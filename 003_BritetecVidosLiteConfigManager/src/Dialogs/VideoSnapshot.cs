using System;
using System.ComponentModel;
using System.Drawing;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// One snapshot of a video input of a device; Load fetches it once and passes the picture
    /// (or null) to imageReceived with this snapshot as sender.
    /// </summary>
    public class VideoSnapshot : IDisposable
    {
        private readonly IDevice m_device;
        private readonly string m_url;

        public Action<object, Image> imageReceived;

        public WebImageLoader Loader { get; }

        public string Name => m_device.Name;
        public string DeviceID => m_device.URL.ID;
        public DeviceType DeviceType => m_device.Type;
        public int CameraID { get; }

        public VideoSnapshot(IDevice device, string url, int cameraID, ISynchronizeInvoke sync)
        {
            m_device = device;
            m_url = url;
            CameraID = cameraID;
            Loader = new WebImageLoader(sync);
            Loader.imageReceived = (sender, image) => imageReceived?.Invoke(this, image);
        }

        public void Load()
        {
            Loader.LoadPicture(m_url, m_device);
        }

        public void Cancel()
        {
            Loader.Stop();
        }

        public void Dispose()
        {
            Loader.Dispose();
        }
    }
}
