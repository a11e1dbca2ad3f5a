// Stand-in for the video SDK's live-view enumerations (namespace Ixdalin.VideoSDK.Live): VCA plugin states and overlay display modes.
using System;

namespace Ixdalin.VideoSDK.Live
{
    public enum VcaConfigStates
    {
        Uninitialized,
        Connected,
        Disconnecting,
        LoadingPlugin,
        PluginLoaded,
        Uploading,
        Downloading,
        UploadSucceeded,
        Error,
        Attached,
        Configured,
        CONFIGURED,
        Display,
        Ready,
        Terminated,
        Idle,
        Live,
        Playback,
        TransitingOn,
        TransitingOff,
        SyncedAndEnabled,
        VcaNotAttached,
        VcaNotConfigured,
        britetecLive,
        britetecLiveNotSave,
        britetecError,
        britetecForwardVideo,
        britetecNoConfig,
        britetecPending,
        stateNone,
        stateConfigStart,
        stateConfigStop,
        stateConfigFailed,
        stateInitializeStart,
        stateInitializeStop,
        stateInitializeFailed,
    }

    [Flags]
    public enum VcaDisplayModes
    {
        None = 0,
        modeNone = 0,
        Disabled = 1 << 0,
        NoDisplay = 1 << 1,
        Preview = 1 << 2,
        JpegOverlay = 1 << 3,
        Metadata = 1 << 4,
        MetadataDraw = 1 << 5,
        DebugData = 1 << 6,
        FrameNumber = 1 << 7,
        Timestamp = 1 << 8,
        GridOverlay = 1 << 9,
        ForensicsLevel = 1 << 10,
        ObjectPathDraw = 1 << 11,
        HeatMapDraw = 1 << 12,
        CrowdAnalysisDraw = 1 << 13,
        FormAnalysisDraw = 1 << 14,
        MaitreAnalysisDraw = 1 << 15,
        MaitreAnalysis3DDraw = 1 << 16,
        GraphicsDrw3D = 1 << 17,
        ApplyAlways = 1 << 18,
        vdmNotVisible = 1 << 19,
        vdmModVisible = 1 << 20,
        vdmNotSave = 1 << 21,
        VcaAll = ObjectPathDraw | HeatMapDraw | CrowdAnalysisDraw | FormAnalysisDraw | MaitreAnalysisDraw | MaitreAnalysis3DDraw | GraphicsDrw3D | MetadataDraw,
        ShowVcaAll = VcaAll | Metadata,
        MaskAll = VcaAll | Metadata | DebugData | FrameNumber | Timestamp | GridOverlay | ForensicsLevel,
        All = MaskAll | Preview | JpegOverlay,
        AllVcaDisplayModes = All
    }

    public enum PTZModeEnum
    {
        Absolute,
        Normalized
    }
}
