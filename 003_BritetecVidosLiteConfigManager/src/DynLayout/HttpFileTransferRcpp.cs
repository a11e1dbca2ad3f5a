using System.Collections.Generic;
using System.ComponentModel;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Downloads one file of each device's web server (e.g. "unicodemap.js") as text; JobDone is
    /// raised once per device.
    /// </summary>
    public class HttpFileTransferRcpp
    {
        public class Job
        {
            public IDevice Device;
            public string payload;
        }

        public delegate void JobDoneEvent(bool success, Job job);

        public event JobDoneEvent JobDone;

        public string Filename { get; set; }

        /// <param name="sync">Thread to raise JobDone on; null: the answering thread.</param>
        public void StartDownload(ISynchronizeInvoke sync, List<IDevice> devices)
        {
            foreach (IDevice device in devices)
            {
                var job = new Job { Device = device };
                var vo = new ValueOptions((id, val, o) =>
                {
                    job.payload = val as string;
                    JobDone?.Invoke(!o.Error && job.payload != null, job);
                })
                {
                    Sync = sync,
                    Device = device,
                };
                if (device is Device d)
                {
                    d.HttpDownloadStringAsync(new DeviceValueRequest("/" + Filename, vo));
                }
                else
                {
                    vo.SendError(-1, "No web server");
                }
            }
        }
    }
}
