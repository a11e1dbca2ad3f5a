// Stand-in for the video SDK's GCA interop interfaces (namespace Ixdalin.VideoSDK.GCALib): media database and search sessions, time values, diagnostics log, security core.
using System;
using System.Diagnostics;
using Ixdalin.VideoSDK.Live;
using Ixdalin.VideoSDK.MediaDatabase;

namespace Ixdalin.VideoSDK.GCALib
{
    public interface ITime64
    {
        DateTime UTC { get; set; }
    }

    public interface ISearchSession
    {
        void AddEventFilter(EventTypeEnum eventType);
        void ClearEventFilter();
        void Stop();
    }

    public interface ISearchSession2 : ISearchSession
    {
        void AddIdentifierFilter(int identifier);
        Time64 StartTimeFilter { get; set; }
        Time64 EndTimeFilter { get; set; }
        long TimelineGranularity { get; set; }
        void Start(int maxResults);
    }

    public interface ITimeline
    {
        TimelineRowInfo get_TimelineInfo(int row);
    }

    public interface IMediaDatabase
    {
        SearchSession CreateSearchSession();
    }

    public interface IGCACollection
    {
    }

    public delegate void _IVcaConfigEvents_StateChangedEventHandler(VcaConfig EventSource, VcaConfigStates state);

    public interface IVcaConfig
    {
    }

    public interface _IVcaConfigEvents_Event
    {
        event _IVcaConfigEvents_StateChangedEventHandler StateChanged;
    }

    public interface IDiagnosticLog
    {
        void LogMessage(string className, string functionName, string type, int level, string message);
    }

    public interface DiagnosticLog : IDiagnosticLog
    {
    }

    /// <summary>The SDK's diagnostics log: the stand-in writes each message to the trace listeners.</summary>
    public class DiagnosticLogClass : DiagnosticLog
    {
        public void LogMessage(string className, string functionName, string type, int level, string message)
        {
            Trace.WriteLine($"{className}.{functionName} [{type}/{level}] {message}", "VideoSDK");
        }
    }

    public interface ISecurityProperties
    {
        int SecurityProperties { get; set; }
    }

    /// <summary>The SDK's core object; it keeps the security properties the program sets.</summary>
    public class CoreClass : ISecurityProperties
    {
        public int SecurityProperties { get; set; }
    }
}
