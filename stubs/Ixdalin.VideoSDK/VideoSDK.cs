// Stand-in for the video SDK's core types (namespace Ixdalin.VideoSDK): data streams and the VCA configuration buffer.
using System;
using System.Reflection;

// The program reads the SDK's file version to tell that the SDK is there (Config.GetVsdkVersion).
[assembly: AssemblyFileVersion("1.0.0.0")]

namespace Ixdalin.VideoSDK
{
    public enum StreamingProtocolEnum
    {
        RCP,
        HTTP,
        RTSP
    }

    public delegate void _IDataStreamEvents_ConnectionStateChangedEventHandler(DataStream pDataStream, Device.ConnectResultEnum State);

    /// <summary>A media stream of a device; the stand-in carries no media.</summary>
    public interface DataStream
    {
        StreamingProtocolEnum Protocol { get; set; }
        int Volume { get; set; }
        event _IDataStreamEvents_ConnectionStateChangedEventHandler ConnectionStateChanged;
    }

    public class DataStreamClass : DataStream, ILiveDataStream
    {
        public StreamingProtocolEnum Protocol { get; set; }
        public int Volume { get; set; }
        public object TimingReceiver => null;
        public event _IDataStreamEvents_ConnectionStateChangedEventHandler ConnectionStateChanged;
    }

    public interface ILiveDataStream
    {
        object TimingReceiver { get; }
    }

    public interface IBasicLatencyStatisticsConfig
    {
        double OutlierThreshold { get; set; }
    }

    public interface IBasicLatencyStatisticsEstimator
    {
        IBasicLatencyStatisticsConfig Config { get; }
        object LatencyStatisticsReceiver { get; }
    }

    public interface IBasicLatencyConfig
    {
        int DebounceThresholdInMs { get; set; }
        int CorrectionWindowInMs { get; set; }
    }

    public interface IBasicLatencyController
    {
        IBasicLatencyConfig Config { get; }
    }

    /// <summary>A VCA configuration as the renderer hands it over: the raw tag buffer and its id.</summary>
    public class VcaConfigData
    {
        public byte[] Buffer { get; set; }
        public uint ID { get; set; }
        public int BufferSize => Buffer?.Length ?? 0;
    }

    public class VcaConfigDataClass : VcaConfigData
    {
    }
}
