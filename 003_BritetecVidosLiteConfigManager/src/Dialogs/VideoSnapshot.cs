using System;
using System.ComponentModel;
using System.Drawing;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// One camera's snapshot in the snapshot list: the device and camera it shows and the loader
    /// that fetches it. The picture goes to imageReceived with the snapshot as sender.
    /// </summary>
    public class VideoSnapshot : IDisposable
    {
        private readonly IDevice m_device;
        private readonly string m_url;

        public Action<object, Image> imageReceived;

        public WebImageLoader Loader { get; }

        public string Name { get; }

        public DeviceType DeviceType { get; }

        /// <summary>The device's URL id, as DeviceManager.GetDeviceByUrlID takes it.</summary>
        public string DeviceID { get; }

        public int CameraID { get; }

        public VideoSnapshot(IDevice device, string url, int cameraID, ISynchronizeInvoke sync)
        {
            m_device = device;
            m_url = url;
            CameraID = cameraID;
            Name = device.Name;
            DeviceType = device.Type;
            DeviceID = device.URL?.ID;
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
            Loader.imageReceived = null;
            Loader.error = null;
            Loader.Dispose();
        }
    }
}
