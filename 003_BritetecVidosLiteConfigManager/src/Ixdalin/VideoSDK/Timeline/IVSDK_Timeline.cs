/*
 * Declares the COM-visible contract of a recording timeline. A panel holds lines, and each line
 * holds tracks bound to a media database plus marks and selected slices. Each mark pairs a time
 * interval with a MarkTypes value and text. The panel zooms in fixed steps, filters and searches
 * by mark type, seeks and plays, and raises events for range selection, seeks and right clicks. A
 * separate appearance interface sets colors, fonts, sizes and scrollbar bitmaps, and the fixed
 * Guid attributes give each type a stable COM identity.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using Ixdalin.VideoSDK.MediaDatabase;

namespace Ixdalin.VideoSDK.Timeline
{
    [Guid("ADDE3858-29AB-4679-9E9C-94FD756DD7B3")]
    public interface ITimeInterval
    {
        /// <summary>
        /// Range start time
        /// </summary>
        Ixdalin.VideoSDK.MediaDatabase.Time64 Start { get; set; }
        /// <summary>
        /// Range end time
        /// </summary>
        Ixdalin.VideoSDK.MediaDatabase.Time64 End { get; set; }
        /// <summary>
        /// Read-only unsigned 64-bit forms of the bounds with no setters, so an interval is changed
        /// only through Start and End.
        /// </summary>
        ulong StartUTCMsec2000 { get; }
        ulong EndUTCMsec2000 { get; }
    }

    /// <summary>
    /// Each value is the span in seconds: 900 is 15 × 60, 86400 is 24 × 3600, and 2678400 is 31 ×
    /// 86400.
    /// </summary>
    [Guid("C3E45673-BB62-41c4-8EA8-C8109FFB8F78")]
    public enum ZoomSteps
    {
        _1_min = 60,
        _15_min = 900,
        _1_h = 3600,
        _12_h = 43200,
        _1_d = 86400,
        _7_d = 604800,
        _31_d = 2678400,
    }

    /// <summary>
    /// Flags enum in which each kind is one bit, so masks combine kinds, e.g. NormalRecording |
    /// MotionRecording = 0x6. No member uses bit 0x8, and All = 0x00FFFFFF sets the low 24 bits,
    /// which covers every defined kind up to Accentuation at 0x20000.
    /// </summary>
    [Guid("125B755D-A554-464d-932E-997728E846F5"), Flags]
    public enum MarkTypes
    {
        No = 0x00000000,
        NoRecording = 0x00000001,
        NormalRecording = 0x00000002,
        MotionRecording = 0x00000004,
        VideoLossRecording = 0x00000010,
        Audio = 0x00000020,
        AtmPos = 0x00000040,
        Bookmark = 0x00000080,
        AudioGraph = 0x00000100,
        MotionGraph = 0x00000200,
        VcaGraph = 0x00000400,
        Protected = 0x00000800,
        Clipmark = 0x00001000,
        Selection = 0x00002000,
        InputAlarmRecording = 0x00004000,
        ProgressBar = 0x00008000,
        Offline = 0x00010000,
        Accentuation = 0x00020000,
        All = 0x00FFFFFF,
    }

    public delegate void SelectedTimeRangeHandler(ITimeInterval range);
    public delegate void SeekPerformedHandler(Ixdalin.VideoSDK.MediaDatabase.Time64 time);
    public delegate void StepPerformedHandler();
    /// <summary>
    /// Delivers the clicked position both as a timeline Time64 and as a screen Point, together with
    /// the line collection, a MarkTypes value and text.
    /// </summary>
    public delegate void TimelineMouseHandler(ILineCollection lines, Ixdalin.VideoSDK.MediaDatabase.Time64 time, MarkTypes eventType, string text, System.Drawing.Point pos);

    /// <summary>
    /// A track couples a media database with an integer track index.
    /// </summary>
    [Guid("F5B467A5-3AEC-4712-A3E7-FE7654D11D2E")]
    public interface ITLTrack
    {
        Ixdalin.VideoSDK.GCALib.IMediaDatabase Database { get; set; }
        int TrackIndex { get; set; }
    }

    [Guid("9676B2D6-CF47-4c4b-BCB6-39E7B839B6EC")]
    public interface ITLTrackCollection : System.Collections.ICollection
    {
        ITLTrack this[int index] { get; set; }
        void Add(ITLTrack track);
        void Remove(ITLTrack track);
        void RemoveAt(int index);
        int IndexOf(ITLTrack track);
    }

    [Guid("2FB403B8-FE30-4e37-8046-7483B2332906")]
    public interface IMark
    {
        ITimeInterval TimeInterval { get; set; }
        MarkTypes Type { get; set; }
        String Text { get; set; }
    }

    /// <summary>
    /// Besides removal by item or index, also offers Remove(MarkTypes), which takes a type mask
    /// instead of a mark.
    /// </summary>
    [Guid("74B6025C-8C03-49c3-9857-724217DF3557")]
    public interface IMarkCollection : System.Collections.ICollection
    {
        IMark this[int index] { get; set; }
        void Add(IMark mark);
        void Remove(IMark mark);
        void Remove(MarkTypes types);
        void RemoveAt(int index);
        int IndexOf(IMark mark);
    }

    /// <summary>
    /// Unlike the track and mark collections, the line collection also offers Clear.
    /// </summary>
    [Guid("BF66D1DB-765A-408b-8DAA-BDC57949C8E3")]
    public interface ILineCollection : System.Collections.ICollection
    {
        ILine this[int index] { get; set; }
        void Add(ILine line);
        void Remove(ILine line);
        void Clear();
        void RemoveAt(int index);
        int IndexOf(ILine line);
    }

    /// <summary>
    /// Tracks, Marks and SelectedSlices are get-only, so a line's collections are edited in place
    /// rather than replaced.
    /// </summary>
    [Guid("8FDACBB0-3035-46f2-ABC1-008F0E435CF3")]
    public interface ILine
    {
        ITLTrackCollection Tracks { get; }
        String Name { get; set; }
        IMarkCollection Marks { get; }
        IMarkCollection SelectedSlices { get; }
    }

    /// <summary>
    /// Values run Big 0, Small 1, Normal 2, so default(Dimension) is Big, not Normal.
    /// </summary>
    [Guid("CC703FF7-9943-4be1-85B7-0D7BCAE756DF")]
    public enum Dimension
    {
        Big,
        Small,
        Normal,
    }

    /// <summary>
    /// This timeline ICustomAppearance is distinct from Ixdalin.StoreManagerUI.ICustomAppearance;
    /// qualify the namespace when both are imported.
    /// </summary>
    [Guid("35C1176E-F5DC-4232-9286-DAAC575D328C")]
    public interface ICustomAppearance
    {
        Color ScrollbarBackColor { get; set; }

        /// <summary>
        /// Scrollbar pictures are set per element through this method, one Bitmap for each
        /// ScrollbarElements value, rather than through properties.
        /// </summary>
        void SetScrollbarElement(ScrollbarElements element, Bitmap bitmap);

        bool EnableSplitter { get; set; }
        Color SplitterColor { get; set; }
        int SplitterWidth { get; set; }
        int CameraAreaWidth { get; set; }
        Color CameraAreaBackColor { get; set; }
        System.Drawing.Font CameraAreaTextFont { get; set; }
        Color CameraAreaTextColor { get; set; }
        Color ScaleBackColor { get; set; }
        Color ScaleForeColor { get; set; }
        System.Drawing.Font ScaleTextFont { get; set; }
        Color ScaleTextColor { get; set; }
        bool EnableSelection { get; set; }
        Color TimelineAreaBackColor { get; set; }
        /// <summary>
        /// Item height and margin take a Dimension, not a pixel count.
        /// </summary>
        Dimension TimlineItemHeight { get; set; }
        Dimension TimlineItemMargin { get; set; }
        Color HairlineColor { get; set; }
    }

    /// <summary>
    /// Two buttons, plus a slider drawn in three parts (top, middle, bottom) for each of the
    /// default, mouse-over and pressed states.
    /// </summary>
    [Guid("D9E8E4E5-0F7B-4b75-BC7E-205EEF2B51AE")]
    public enum ScrollbarElements
    {
        ButtonUp,
        ButtonDown,
        SliderDefaultTop,
        SliderDefaultMiddle,
        SliderDefaultBottom,
        SliderMouseOverTop,
        SliderMouseOverMiddle,
        SliderMouseOverBottom,
        SliderPressedTop,
        SliderPressedMiddle,
        SliderPressedBottom
    }

    /// <summary>
    /// Lines holds the content, the Filter, TimelineSearchFilter and HopFilter masks choose mark
    /// kinds for their uses, and the events report selection, seeks and right clicks back to the
    /// caller.
    /// </summary>
    [Guid("52715C9A-D161-4b6a-96B4-C9426AED34CC")]
    public interface ITimelinePanel
    {
        void SetMarkColor(MarkTypes type, System.Drawing.Color color);

        ILineCollection Lines { get; }
        PlaybackController PlaybackControler { get; set; }
        ITimeInterval SelectedTimeRange { get; set; }
        ILine SelectedLine { get; set; }
        bool CollapsedView { get; set; }
        MarkTypes Filter { get; set; }
        MarkTypes TimelineSearchFilter { get; set; }
        /// <summary>
        /// The search is started with a mark mask and an intern flag; SetSearchProgress reports an
        /// integer progress together with the direction to paint.
        /// </summary>
        void StartSearch(MarkTypes type, bool intern);
        void StopSearch();
        void SetSearchProgress(int progress, bool paintDirectionIsForward);
        /// <summary>
        /// SetZoom takes one of the fixed ZoomSteps spans, while Zoom reads or sets the zoom as a
        /// time interval.
        /// </summary>
        void SetZoom(ZoomSteps range);
        ITimeInterval Zoom { get; set; }

        /// <summary>
        /// Enlarges or shrinks the timeline in the amount of one zoom step 
        /// towards both ends from the current center.
        /// </summary>
        void ZoomIn();
        void ZoomOut();
        /// <summary>
        /// Seeking moves to the previous or next mark matching a mask, to an absolute DateTime, or
        /// relative to the last recording position by an integer offset.
        /// </summary>
        void SeekPreviousMark(MarkTypes mark);
        void SeekLastRecordingPosition(int offset);
        void Seek(System.DateTime time);
        /// <summary>
        /// Play takes a signed integer speed and Step a signed integer step count.
        /// </summary>
        void Play(int speed);
        void Step(int steps);
        void SeekNextMark(MarkTypes mark);
        MarkTypes HopFilter { get; set; }
        int PreEventOffset { get; set; }

        event SelectedTimeRangeHandler SelectedTimeRangeChanged;
        event TimelineMouseHandler RightMouseDown;
        event SeekPerformedHandler SeekPerformed;
    }

    /// <summary>
    /// Holds only constants; as const fields they are copied into calling assemblies at compile
    /// time.
    /// </summary>
    public struct VersionInfo
    {
        public const int Major = 0;
        public const int Minor = 70;
        public const int Build = 3;
        public const uint BuildTime = 1225871863;
        public const uint SvnRevision = 453; // 0x000001C5
        public const string ProductVersion = "00.70.0000.0";
    }
}
