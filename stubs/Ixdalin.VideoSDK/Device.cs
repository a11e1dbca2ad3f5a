// Stand-in for the video SDK's device layer (namespace Ixdalin.VideoSDK.Device): connector, device proxy, device finder.
using System;
using System.Collections.Generic;
using System.Threading;
using Ixdalin.VideoSDK.Live;

namespace Ixdalin.VideoSDK.Device
{
    public enum ConnectResultEnum
    {
        Success,
        Tunnelled,
        Reconnected,
        ConnectionLost,
        Failed,
        AuthorizationFailed
    }

    public delegate void _IDeviceConnectorEvents_ConnectResultEventHandler(ConnectResultEnum ConnectResult, string URL, DeviceProxy pDeviceProxy);

    public interface DeviceConnector
    {
        void ConnectAsync(string url, string progId);
        event _IDeviceConnectorEvents_ConnectResultEventHandler ConnectResult;
    }

    /// <summary>
    /// Connects to a device by URL. With no video engine behind it, every connect succeeds and hands back
    /// a proxy with one video input and one audio input whose streams carry nothing. The result is raised
    /// on the caller's synchronization context, as the real connector raises it on the UI thread.
    /// </summary>
    public class DeviceConnectorClass : DeviceConnector
    {
        public event _IDeviceConnectorEvents_ConnectResultEventHandler ConnectResult;

        public void ConnectAsync(string url, string progId)
        {
            var context = SynchronizationContext.Current;
            var proxy = new DeviceProxyClass(url, progId);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                SendOrPostCallback raise = s => ConnectResult?.Invoke(ConnectResultEnum.Success, url, proxy);
                if (context != null)
                    context.Post(raise, null);
                else
                    raise(null);
            });
        }
    }

    public interface DeviceProxy
    {
        VideoInputs VideoInputs { get; }
        AudioInputs AudioInputs { get; }
        Ixdalin.VideoSDK.MediaDatabase.MediaDatabase MediaDatabase { get; }
        void Disconnect();
    }

    public class DeviceProxyClass : DeviceProxy
    {
        public DeviceProxyClass(string url, string progId)
        {
            URL = url;
            ProgID = progId;
            VideoInputs = new VideoInputs(new VideoInput());
            AudioInputs = new AudioInputs(new AudioInput());
        }

        public string URL { get; }
        public string ProgID { get; }
        public bool IsConnected { get; private set; } = true;
        public VideoInputs VideoInputs { get; }
        public AudioInputs AudioInputs { get; }
        public Ixdalin.VideoSDK.MediaDatabase.MediaDatabase MediaDatabase { get; } = new Ixdalin.VideoSDK.MediaDatabase.MediaDatabaseClass();

        public void Disconnect()
        {
            IsConnected = false;
        }
    }

    /// <summary>A one-based collection, as the SDK's COM collections are.</summary>
    public class InputCollection<T>
    {
        private readonly List<T> m_items;

        public InputCollection(params T[] items)
        {
            m_items = new List<T>(items);
        }

        public int Count => m_items.Count;
        public T this[int index] => m_items[index - 1];
    }

    public class VideoInputs : InputCollection<VideoInput>
    {
        public VideoInputs(params VideoInput[] items) : base(items) { }
    }

    public class AudioInputs : InputCollection<AudioInput>
    {
        public AudioInputs(params AudioInput[] items) : base(items) { }
    }

    public class VideoInput
    {
        public CameraController CameraController { get; } = new CameraControllerClass();
        public DataStream Stream { get; } = new DataStreamClass();
    }

    public class AudioInput
    {
        public DataStream Stream { get; } = new DataStreamClass();
    }

    public enum DeviceTypeEnum
    {
        Generic,
        Camera,
        CameraHD,
        CameraSD,
        CameraHDFlex,
        CameraHDFlex_v2,
        ClientSDK,
        Conitec,
        DIBOS_6000,
        DIBOS_7000HD,
        DINION_IP,
        VidosServer,
        DVR,
        LiveViewClient,
        BVMAClient
    }

    public interface DeviceInfo
    {
        string Name { get; }
        string Description { get; }
        string IPAddress { get; }
        string MacAddress { get; }
        string URL { get; }
        string ProgID { get; }
        DeviceTypeEnum Type { get; }
    }

    public interface IDeviceInfo2 : DeviceInfo
    {
        string[] AllURLs { get; }
    }

    public interface IDeviceInfo4 : IDeviceInfo2
    {
        string SoftwareVersion { get; }
    }

    public class DeviceInfos : InputCollection<DeviceInfo>
    {
        public DeviceInfos(params DeviceInfo[] items) : base(items) { }
    }

    public delegate void _IDeviceFinderEvents_DeviceDetectedEventHandler(DeviceInfo pDeviceInfo);
    public delegate void _IDeviceFinderEvents_DeviceRemovedEventHandler(DeviceInfo pDeviceInfo);

    /// <summary>
    /// The SDK's network device finder. The stand-in has no discovery protocol of its own: it finds no
    /// device (the program's own RCP+ and ONVIF scans find the devices), so its events never fire.
    /// </summary>
    public class DeviceFinderClass
    {
        private readonly List<string> m_filters = new List<string>();

        public bool IsDetecting { get; private set; }
        public DeviceInfos DeviceInfos { get; } = new DeviceInfos();

#pragma warning disable CS0067
        public event _IDeviceFinderEvents_DeviceDetectedEventHandler DeviceDetected;
        public event _IDeviceFinderEvents_DeviceRemovedEventHandler DeviceRemoved;
#pragma warning restore CS0067

        public void StartDetect()
        {
            IsDetecting = true;
        }

        public void AddProgIDFilter(string progId)
        {
            m_filters.Add(progId);
        }

        public void StopDetect()
        {
            IsDetecting = false;
        }
    }
}
