/*
 * Keeps a snapshot of a TLAppearance's drawing values in read-only properties, and only
 * UpdateApperance sets them. Painting code reads the properties here, so a change made to the
 * appearance afterwards is not seen until UpdateApperance runs again. Brushes, pens, fonts and the
 * hashtable are the appearance's own objects, shared rather than copied, while colours and
 * integers are copied as values. Until the first UpdateApperance call every reference property is
 * null and every value property holds its default.
 */
using System.Collections;
using System.Drawing;

namespace Ixdalin.VideoSDK.Timeline
{
    /// <summary>
    /// The drawing values of a TLAppearance as one part of the timeline last took them, so painting
    /// reads them without going back to the shared appearance.
    /// </summary>
    internal class TLAppearanceProvider
    {
        /// <summary>
        /// Null until UpdateApperance first runs; a painter that reads it earlier gets no brush.
        /// </summary>
        public Brush CameraAreaTextBrush { get; private set; }

        public Font CameraAreaTextFont { get; private set; }

        public Font CameraAreaTextFontBold { get; private set; }

        public MarkTypes Filter { get; private set; }

        public Brush HarilineBrush { get; private set; }

        public Brush MarkBrushAccentuation { get; private set; }

        public Brush MarkBrushAudio { get; private set; }

        public Brush MarkBrushBookmark { get; private set; }

        public Brush MarkBrushClipmark { get; private set; }

        public Brush MarkBrushInputAlarmRecording { get; private set; }

        public Brush MarkBrushMotionRecording { get; private set; }

        public Brush MarkBrushNoRecording { get; private set; }

        public Brush MarkBrushNormalRecording { get; private set; }

        public Brush MarkBrushOffline { get; private set; }

        public Brush MarkBrushProtected { get; private set; }

        public Brush MarkBrushSelection { get; private set; }

        public Brush MarkBrushVideoLossRecording { get; private set; }

        public Brush ProgressBrush { get; private set; }

        public Brush RulerBackground { get; private set; }

        public Brush RulerTextBrush { get; private set; }

        public Pen RulerTickPen { get; private set; }

        /// <summary>
        /// Color is a struct, so this keeps the value from the last update, even if the appearance
        /// later gets a new colour.
        /// </summary>
        public Color ScaleBackColor { get; private set; }

        public Color ScaleForeColor { get; private set; }

        public Font ScaleTextFont { get; private set; }

        public Color ScrollbarBackColor { get; private set; }

        /// <summary>
        /// The same Hashtable instance as the appearance's, so entries added or removed there show
        /// here at once without another update.
        /// </summary>
        public Hashtable ScrollbarElements { get; private set; }

        public Color SplitterColor { get; private set; }

        public int SplitterWidth { get; private set; }

        public Brush TimelineAreaBackGroudBrush { get; private set; }

        /// <summary>
        /// Integers copied at update time; 0 before the first call.
        /// </summary>
        public int TimelineItemHeightValue { get; private set; }

        public int TimelineItemMarginValue { get; private set; }

        public MarkTypes TimelineSearchFilter { get; private set; }

        /// <summary>Takes the current values of the appearance.</summary>
        public void UpdateApperance(TLAppearance appearance)
        {
            // Each assignment copies a reference, so the provider holds the very brushes and fonts
            // of the appearance and does not own them; disposing them through either side affects
            // both.
            CameraAreaTextBrush = appearance.CameraAreaTextBrush;
            CameraAreaTextFont = appearance.CameraAreaTextFont;
            CameraAreaTextFontBold = appearance.CameraAreaTextFontBold;
            Filter = appearance.Filter;
            HarilineBrush = appearance.HarilineBrush;
            MarkBrushAccentuation = appearance.MarkBrushAccentuation;
            MarkBrushAudio = appearance.MarkBrushAudio;
            MarkBrushBookmark = appearance.MarkBrushBookmark;
            MarkBrushClipmark = appearance.MarkBrushClipmark;
            MarkBrushInputAlarmRecording = appearance.MarkBrushInputAlarmRecording;
            MarkBrushMotionRecording = appearance.MarkBrushMotionRecording;
            MarkBrushNoRecording = appearance.MarkBrushNoRecording;
            MarkBrushNormalRecording = appearance.MarkBrushNormalRecording;
            MarkBrushOffline = appearance.MarkBrushOffline;
            MarkBrushProtected = appearance.MarkBrushProtected;
            MarkBrushSelection = appearance.MarkBrushSelection;
            MarkBrushVideoLossRecording = appearance.MarkBrushVideoLossRecording;
            ProgressBrush = appearance.ProgressBrush;
            RulerBackground = appearance.RulerBackground;
            RulerTextBrush = appearance.RulerTextBrush;
            RulerTickPen = appearance.RulerTickPen;
            ScaleBackColor = appearance.ScaleBackColor;
            ScaleForeColor = appearance.ScaleForeColor;
            ScaleTextFont = appearance.ScaleTextFont;
            ScrollbarBackColor = appearance.ScrollbarBackColor;
            ScrollbarElements = appearance.ScrollbarElements;
            SplitterColor = appearance.SplitterColor;
            SplitterWidth = appearance.SplitterWidth;
            TimelineAreaBackGroudBrush = appearance.TimelineAreaBackGroudBrush;
            TimelineItemHeightValue = appearance.TimelineItemHeightValue;
            TimelineItemMarginValue = appearance.TimelineItemMarginValue;
            // One call replaces every value at once; a value added to TLAppearance needs both a
            // property here and an assignment in this method to reach painting.
            TimelineSearchFilter = appearance.TimelineSearchFilter;
        }
    }
}
