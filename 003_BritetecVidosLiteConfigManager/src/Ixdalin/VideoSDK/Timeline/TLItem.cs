/*
 * Draws one timeline row covering all tracks of a set of lines, and drives the background searches
 * that supply its marks. The constructor subscribes to zoom and dimension events and starts a
 * search on each track's DatabaseReader. Zoom changes restart that search through InitSearch. On
 * each Paint, the visible range is converted to milliseconds since 2000-01-01 and the ms-per-pixel
 * factor is stored in fields. buildCoordinates then rasterises the reader marks and the line user
 * marks into one byte-per-pixel array per category, which Paint turns into rectangles and
 * polygons.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using Ixdalin.VideoSDK.GCALib;

namespace Ixdalin.VideoSDK.Timeline
{
    /// <summary>
    /// Describes a timeline item >= day
    /// </summary>
    internal class TLItem:IDisposable
    {
        #region Variables
        /// <summary>
        /// Source of every track and user mark this item shows; each track in it is cast to
        /// TLTrack, so other ILine or track types fail at that cast.
        /// </summary>
        public TLLineCollection lines;
        /// <summary>
        /// Spans the full area width and starts at m_top, with the height from
        /// TLAppearance_TimelineItemDimensionChanged, so m_height must be set before this is used.
        /// </summary>
        public System.Drawing.Rectangle Rect
        {
            get { return new System.Drawing.Rectangle(0, m_top, tlArea.Width, m_height); }
        }
        public void Invalidate() { tlArea.Invalidate(Rect); }
        public ILine FirstLine
        {
            get { return lines[0]; }
        }

        /// <summary>
        /// Integer mean of the Progress values of every track's DatabaseReader across all lines;
        /// for example 50 and 75 give 125 / 2 = 62.
        /// </summary>
        public int Progress
        {
            get
            {
                int progress = 0;
                int count = 0;
                for (int l = 0; l < lines.Count; l++)
                {
                    for (int t = 0; t < lines[l].Tracks.Count; t++)
                    {
                        progress += ((TLTrack)(lines[l].Tracks[t])).DatabaseReader.Progress;
                        count++;
                    }
                }
                // Keeps an item with no tracks from dividing by zero.
                if (count == 0)
                    return 0;
                return progress / count;
            }
        }
        /// <summary>
        /// Set once by Dispose so that any later zoom event reaching InitSearch does nothing.
        /// </summary>
        private bool dipose;
        /// <summary>
        /// Base for the millisecond values Paint computes; they are compared with the marks'
        /// StartUTCMsec2000/EndUTCMsec2000, so both must use the same base or marks land in the
        /// wrong columns.
        /// </summary>
        private DateTime offset = new DateTime(2000,1,1,0,0,0,0);
        #endregion
        /// <summary>
        /// Takes ownership of the tracks' DatabaseReaders, which Dispose disposes. The
        /// subscriptions made here, including one to a static event that keeps this item reachable,
        /// are removed only by Dispose.
        /// </summary>
        public TLItem(TLLineCollection lines, TLArea tlArea)
        {
            this.lines = lines;
            this.tlArea = tlArea;

            // Runs first so m_height, and with it Rect, is valid before any painting or search
            // starts.
            TLAppearance_TimelineItemDimensionChanged();

            this.tlArea.TimelineScale.RangeChanged += new EventHandler(TimelineScale_RangeChanged);
            this.tlArea.TimelineScale.ZoomFactorChanged += new TLScale.ZoomFactorChangedEvent(TimelineScale_ZoomFactorChanged);
            TLAppearance.TimelineItemDimensionChanged += new TLAppearance.TimelineItemDimensionChangedEvent(TLAppearance_TimelineItemDimensionChanged);
            // Starts the first search for the range that is visible at construction time.
            InitSearch(tlArea.TimelineScale.Range.begin, tlArea.TimelineScale.Range.end);
        }

        /// <summary>
        /// Must be called to release the item; the static TLAppearance event otherwise keeps a
        /// reference to it.
        /// </summary>
        public virtual void Dispose()
        {
            dipose = true;
            // Removing a new delegate instance works because delegates compare equal by target and
            // method.
            tlArea.TimelineScale.RangeChanged -= new EventHandler(TimelineScale_RangeChanged);
            tlArea.TimelineScale.ZoomFactorChanged -= new TLScale.ZoomFactorChangedEvent(TimelineScale_ZoomFactorChanged);
            TLAppearance.TimelineItemDimensionChanged -= new TLAppearance.TimelineItemDimensionChangedEvent(TLAppearance_TimelineItemDimensionChanged);
            // Every reader of every track is disposed here, so the tracks cannot be reused after
            // this item is disposed.
            for (int l = 0; l < lines.Count; l++)
            {
                for (int t = 0; t < lines[l].Tracks.Count; t++)
                {
                    ((TLTrack)(lines[l].Tracks[t])).DatabaseReader.Dispose();
                }
            }
        }
        
        /// <summary>
        /// (re)starts the timeline search of all tracks
        /// </summary>
        private void InitSearch( DateTime start, DateTime end)
        {
            // A search may not start once the item is disposed.
            if (dipose)
                return;
            DateTime annie = DateTime.Now;
            // timeInterval is the search range and may grow to take in the selection;
            // timeIntervalZoomStart stays the requested visible range.
            TimeInterval timeInterval = new TimeInterval(start,end);
            TimeInterval timeIntervalZoomStart = new TimeInterval(start, end);

            // An empty selection, where start equals end, is ignored. Otherwise the range is
            // widened on each side so the whole selection is covered; for example, a view from
            // 10:00 to 11:00 with a selection from 09:30 to 10:15 searches 09:30 to 11:00.
            if (tlArea.SelectionStart != tlArea.SelectionEnd)
            {
                if (tlArea.SelectionStart < start)
                    timeInterval.begin = tlArea.SelectionStart;
                if (tlArea.SelectionEnd > end)
                    timeInterval.end = tlArea.SelectionEnd;
            }
            // Returns early, starting no search for any track, as soon as one reader reports that
            // the visible range is included and its own range has the same length in seconds.
            for (int l = 0; l < lines.Count; l++)
            {
                for (int t = 0; t < lines[l].Tracks.Count; t++)
                {
                    if (((TLTrack)(lines[l].Tracks[t])).DatabaseReader.rangeIncluded(timeIntervalZoomStart))
                    {
                        if ( ( (TLTrack)( lines[ l ].Tracks[ t ] ) ).DatabaseReader.Range.Length.TotalSeconds == timeIntervalZoomStart.Length.TotalSeconds)
                        {
                            return;
                        }
                    }
                }
            }
         
         
            // Each reader also receives the pixel width, which lets it size its results to the
            // columns that Paint fills.
            for (int l = 0; l < lines.Count; l++)
            {
                for (int t = 0; t < lines[l].Tracks.Count; t++)
                {
                    ((TLTrack)(lines[l].Tracks[t])).DatabaseReader.StartTLSearch(timeIntervalZoomStart, timeInterval, Rect.Width);
                }
            }
        }
        /// <summary>
        /// called every time the timeline area changes i.e. scroll
        /// </summary>
        private void TimelineScale_RangeChanged(object sender, EventArgs e)
        {        
        }
        /// <summary>
        /// start seek on new timeintervall
        /// </summary>
        private void TimelineScale_ZoomFactorChanged(DateTime start, DateTime end)
        {
            // Each zoom change restarts the search on the new visible range, subject to the early
            // return in InitSearch.
            InitSearch(start, end);
        }

        /// <summary>
        /// marks in timeline rect
        /// seach between selection start and selection end
        /// </summary>
        public void SearchStart(MarkTypes type)
        {
            // The selection bounds are converted through tlArea.getTime64, and every track's
            // reader gets the same mark type and interval.
            for (int l = 0; l < lines.Count; l++)
            {
                for (int t = 0; t < lines[l].Tracks.Count; t++)
                {
                    ((TLTrack)(lines[l].Tracks[t])).DatabaseReader.startEventSearch(type, tlArea.getTime64(tlArea.SelectionStart), tlArea.getTime64(tlArea.SelectionEnd));
                }
                
            }
        }
        /// <summary>
        /// Stops the event search on every reader that SearchStart started.
        /// </summary>
        public void SearchStop()
        {
            for (int l = 0; l < lines.Count; l++)
            {
                for (int t = 0; t < lines[l].Tracks.Count; t++)
                {
                    ((TLTrack)(lines[l].Tracks[t])).DatabaseReader.stopEventSearch();
                }
            }
        }


        private void UpdateContent()
        {
        }

        /// <summary>
        /// umsetzung von DatabaseReader.getBitmapArray()
        /// </summary>
        public virtual void Paint(PaintEventArgs pe)
        {

            // Visible range as milliseconds since offset, kept in fields because insertCoordinates
            // reads start and xFactor.
            end = (ulong)(tlArea.Range.end - offset).TotalMilliseconds;
            start = (ulong)(tlArea.Range.begin - offset).TotalMilliseconds;
            // Milliseconds per pixel column; for example, a one-hour range of 3,600,000 ms on a
            // 600 px area gives 6000. A zero-length range gives 0, which makes insertCoordinates
            // skip every mark.
            xFactor = ((double)(end - start)) / ((double)tlArea.Width);

            // Must run after start, end and xFactor are set, because it converts every mark to
            // columns with them.
            buildCoordinates();
            int left = 0;
            int right = 0;
            Graphics g = pe.Graphics;
            // Fills the top margin strip. The strip of item height after it is not filled here
            // because the no-recording fill below covers it. The next strip below that band gets
            // the background brush.
            Rectangle myRect = Rect;
            myRect.Y = m_top;
            myRect.Height = tlArea.TLAppearanceProvider.TimelineItemMarginValue;
            g.FillRectangle(tlArea.TLAppearanceProvider.TimelineAreaBackGroudBrush, myRect);
            myRect.Y += myRect.Height;
            myRect.Height = tlArea.TLAppearanceProvider.TimelineItemHeightValue;
            
            myRect.Y += myRect.Height;
            myRect.Height = tlArea.TLAppearanceProvider.TimelineItemHeightValue;
            g.FillRectangle(tlArea.TLAppearanceProvider.TimelineAreaBackGroudBrush, myRect);
            
            Rectangle rect = new Rectangle(0, m_top + tlArea.TLAppearanceProvider.TimelineItemMarginValue, tlArea.Width, tlArea.TLAppearanceProvider.TimelineItemHeightValue);
            // Base layer for the whole mark band; each column with no category mark keeps this
            // colour.
            g.FillRectangle(tlArea.TLAppearanceProvider.MarkBrushNoRecording, rect);
            // Layer order matters because later fills paint over earlier ones in the same band:
            // recorded, offline, motion, input alarm, video loss, then protected and accentuation.
            paintRect(g, bmVideoRecorded, tlArea.TLAppearanceProvider.MarkBrushNormalRecording);
            paintRect(g, bmOffline, tlArea.TLAppearanceProvider.MarkBrushOffline);
            // Paint checks the display Filter, while buildCoordinates filled the arrays from
            // TimelineSearchFilter and Filter, so a category is shown only when the needed flags
            // are set.
            if ((tlArea.TLAppearanceProvider.Filter & MarkTypes.MotionRecording) == MarkTypes.MotionRecording)
                paintRect(g, bmMotion, tlArea.TLAppearanceProvider.MarkBrushMotionRecording);
            if ((tlArea.TLAppearanceProvider.Filter & MarkTypes.InputAlarmRecording) == MarkTypes.InputAlarmRecording)
            {
                paintRect(g, bmRelay, tlArea.TLAppearanceProvider.MarkBrushInputAlarmRecording);
                paintRect(g, bmContact, tlArea.TLAppearanceProvider.MarkBrushInputAlarmRecording);
            }
            if ((tlArea.TLAppearanceProvider.Filter & MarkTypes.VideoLossRecording) == MarkTypes.VideoLossRecording) 
                paintRect(g, bmVideoLoss, tlArea.TLAppearanceProvider.MarkBrushVideoLossRecording);
            if ((tlArea.TLAppearanceProvider.Filter & MarkTypes.Bookmark) == MarkTypes.Bookmark)
            {
                left=0;
                right=0;
                // Each non-zero column gets its own downward triangle 6 px tall and 6 px wide,
                // with its tip at m_top + 6, so adjacent bookmark columns overlap.
                for (int i = 0; i < bmBookmarks.Length; i++)
                {
                    if (bmBookmarks[i] != 0)
                    {
                        int view_x = i;
                        Point point1 = new Point(view_x, m_top + 6);
                        Point point2 = new Point(view_x - 3, m_top + 6 -6);
                        Point point3 = new Point(view_x + 3, m_top + 6 -6);
                        Point[] myArray = { point1, point2, point3 };
                        g.FillPolygon(tlArea.TLAppearanceProvider.MarkBrushBookmark, myArray);
                    }
                }
            }
            if ((tlArea.TLAppearanceProvider.Filter & MarkTypes.Clipmark) == MarkTypes.Clipmark)
            {
                left=0;
                right=0;
                // Each run of non-zero columns gets a bracket polygon at its first column and a
                // mirrored one at its last. The inner loop moves i past the run, so the outer loop
                // continues after it.
                int elements = bmClipmarks.Length;
                for (int i = 0; i < elements; i++)
                {
                    // find a segement
                    if (bmClipmarks[i] != 0)
                    {
                        left = i;
                        for (; i < elements && bmClipmarks[i] != 0; i++) ;
                        right = i - 1;
                        // For a one-column run the closing bracket is drawn one pixel to the
                        // right, so the two brackets do not sit in the same column.
                        if (left == right) right++;
                        int view_x = left;
                        Point point1 = new Point(view_x, m_top);
                        Point point2 = new Point(view_x, m_top + m_height);
                        Point point3 = new Point(view_x -1, m_top + m_height - tlArea.TLAppearanceProvider.TimelineItemMarginValue -1);
                        Point point4 = new Point(view_x - 1, m_top + 6);
                        Point point5 = new Point(view_x - 1 - 3, m_top);
                        Point[] myArray = {  point1, point2, point3, point4, point5 };
                        g.FillPolygon(tlArea.TLAppearanceProvider.MarkBrushClipmark, myArray);
                        view_x = right;
                        myArray[0] = new Point(view_x, m_top);
                        myArray[1] = new Point(view_x + 3+1, m_top);
                        myArray[2] = new Point(view_x + 1, m_top + 6 -1);
                        myArray[3] = new Point(view_x + 1, m_top + m_height - tlArea.TLAppearanceProvider.TimelineItemMarginValue);
                        myArray[4] = new Point(view_x, m_top + m_height - tlArea.TLAppearanceProvider.TimelineItemMarginValue);
                        g.FillPolygon(tlArea.TLAppearanceProvider.MarkBrushClipmark, myArray);
                    }
                }
            }
            // bottom line (audio)
            if ((tlArea.TLAppearanceProvider.Filter & MarkTypes.Audio) == MarkTypes.Audio)
            {
                left = 0;
                right = 0;
                // Audio runs are drawn as a 2 px strip along the bottom of the mark band, over the
                // layers painted before them.
                int elements = bmAudioRecorded.Length;

                for (int i = 0; i < elements; i++)
                {
                    // find a segement
                    if (bmAudioRecorded[i] != 0)
                    {
                        left = i;
                        for (; i < elements && bmAudioRecorded[i] != 0; i++) ;
                        right = i - 1;
                        if (left == right) right = left + 1;
                        // The width is right - left, so a run in columns 10 to 14 is 4 px wide and
                        // its last column is left out; a single column gets 1 px.
                        Rectangle r = new Rectangle(left, m_top + tlArea.TLAppearanceProvider.TimelineItemMarginValue + tlArea.TLAppearanceProvider.TimelineItemHeightValue - 2, right - left, 2);
                        g.FillRectangle(tlArea.TLAppearanceProvider.MarkBrushAudio, r);
                    }
                }
            }
            if ((tlArea.TLAppearanceProvider.Filter & MarkTypes.Protected) == MarkTypes.Protected)
                paintRect(g, bmProtected, tlArea.TLAppearanceProvider.MarkBrushProtected);
            // Uses paint value 0, so it fills the columns that no accentuation mark reached. It
            // runs only if buildCoordinates found a shown accentuation mark during this paint.
            if (m_containsAccentuation && ((tlArea.TLAppearanceProvider.Filter & MarkTypes.Accentuation) == MarkTypes.Accentuation))
                paintRect(g, bmAccentuation, tlArea.TLAppearanceProvider.MarkBrushAccentuation, 0);
        }

        /// <summary>
        /// umsetzung von DatabaseReader.paintRect()
        /// </summary>
        private void paintRect(Graphics g, byte[] bitmap, System.Drawing.Brush brush)
        {
            // Marked columns hold 1, as written by insertCoordinates.
            paintRect(g, bitmap, brush, 1);
        }
        /// <summary>
        /// umsetzung von DatabaseReader.paintRect()
        /// </summary>
        private void paintRect(Graphics g, byte[] bitmap, System.Drawing.Brush brush, int paintValue)
        {
            int left=0;
            int right=0;
            int elements = bitmap.Length;

            // Scans for runs of columns equal to paintValue and fills one rectangle per run across
            // the mark band height, instead of one per column.
            for (int i = 0; i < elements; i++)
            {
                // find a segement
                if (bitmap[i] == paintValue)
                {
                    left = i;
                    for (; i < elements && bitmap[i] == paintValue; i++) ;
                    right = i - 1;
                    // A run in columns 10 to 14 becomes x = 10, width 4. A single column 7 gets
                    // right = 8, so it is 1 px wide instead of 0.
                    if (left == right) right = left + 1;
                    Rectangle r = new Rectangle(left, m_top + tlArea.TLAppearanceProvider.TimelineItemMarginValue , right - left, tlArea.TLAppearanceProvider.TimelineItemHeightValue);
                    g.FillRectangle(brush, r);
                }
            }
        }

        /// <summary>
        /// umsetzung von DatabaseReader.BuildCoordinates()
        /// </summary>
        private void buildCoordinates()
        {
            // Reset here so the flag reflects only the marks of this pass.
            m_containsAccentuation = false;

            // All fourteen arrays are recreated at the current area width on each paint, so a
            // resize is picked up and no marks from earlier paints remain.
            bmAudioRecorded = new byte[tlArea.Width];
            bmContact = new byte[tlArea.Width];
            bmNone = new byte[tlArea.Width];
            bmSystem = new byte[tlArea.Width];
            bmVideoSignal = new byte[tlArea.Width];
            bmVideoRecorded = new byte[tlArea.Width];
            bmMotion = new byte[tlArea.Width];
            bmRelay = new byte[tlArea.Width];
            bmVideoLoss = new byte[tlArea.Width];
            bmBookmarks = new byte[tlArea.Width];
            bmClipmarks = new byte[tlArea.Width];
            bmProtected = new byte[tlArea.Width];
            bmOffline = new byte[tlArea.Width];
            bmAccentuation = new byte[tlArea.Width];

            if (lines != null)
            {
                for (int l = 0; l < lines.Count; l++)
                {
                    if (lines[l].Tracks != null)
                    {
                        for (int t = 0; t < lines[l].Tracks.Count; t++)
                        {
                            IMarkCollection coll;

                            // This first pass takes each track's reader results, gated by
                            // TimelineSearchFilter, the filter that governs the search, not the
                            // display.
                            if ((tlArea.TLAppearanceProvider.TimelineSearchFilter & MarkTypes.NormalRecording) == MarkTypes.NormalRecording)
                            {
                                coll = ((TLTrack)(lines[l].Tracks[t])).DatabaseReader.MarksVideoRecorded;
                                if (coll != null)
                                {
                                    for (int i = 0; i < coll.Count; i++)
                                    {
                                        insertCoordinates(bmVideoRecorded, ((TLMark)coll[i]).TimeInterval.StartUTCMsec2000, ((TLMark)coll[i]).TimeInterval.EndUTCMsec2000);
                                    }
                                }
                            }
                            
                            if ((tlArea.TLAppearanceProvider.TimelineSearchFilter & MarkTypes.MotionRecording) == MarkTypes.MotionRecording)
                            {
                                coll = ((TLTrack)(lines[l].Tracks[t])).DatabaseReader.MarksMotion;
                                if (coll != null)
                                {
                                    for (int i = 0; i < coll.Count; i++)
                                    {
                                        insertCoordinates(bmMotion, ((TLMark)coll[i]).TimeInterval.StartUTCMsec2000, ((TLMark)coll[i]).TimeInterval.EndUTCMsec2000);
                                    }
                                }
                            }
                            if ((tlArea.TLAppearanceProvider.TimelineSearchFilter & MarkTypes.Protected) == MarkTypes.Protected) 
                            {
                                coll = ((TLTrack)(lines[l].Tracks[t])).DatabaseReader.MarksProtected;
                                if (coll != null)
                                {
                                    for (int i = 0; i < coll.Count; i++)
                                    {
                                        insertCoordinates(bmProtected, ((TLMark)coll[i]).TimeInterval.StartUTCMsec2000, ((TLMark)coll[i]).TimeInterval.EndUTCMsec2000);
                                    }
                                }
                            }
                            if ((tlArea.TLAppearanceProvider.TimelineSearchFilter & MarkTypes.InputAlarmRecording) == MarkTypes.InputAlarmRecording) 
                            {
                                coll = ((TLTrack)(lines[l].Tracks[t])).DatabaseReader.MarksRelay;
                                if (coll != null)
                                {
                                    for (int i = 0; i < coll.Count; i++)
                                    {
                                        insertCoordinates(bmRelay, ((TLMark)coll[i]).TimeInterval.StartUTCMsec2000, ((TLMark)coll[i]).TimeInterval.EndUTCMsec2000);
                                    }
                                }
                            }
                            // System, video signal and audio marks have no flag of their own and
                            // are all gated by NormalRecording.
                            if ((tlArea.TLAppearanceProvider.TimelineSearchFilter & MarkTypes.NormalRecording) == MarkTypes.NormalRecording) 
                            {
                                coll = ((TLTrack)(lines[l].Tracks[t])).DatabaseReader.MarksSystem;
                                if (coll != null)
                                {
                                    for (int i = 0; i < coll.Count; i++)
                                    {
                                        insertCoordinates(bmSystem, ((TLMark)coll[i]).TimeInterval.StartUTCMsec2000, ((TLMark)coll[i]).TimeInterval.EndUTCMsec2000);
                                    }
                                }
                            }
                            if ((tlArea.TLAppearanceProvider.TimelineSearchFilter & MarkTypes.VideoLossRecording) == MarkTypes.VideoLossRecording) 
                            {
                                coll = ((TLTrack)(lines[l].Tracks[t])).DatabaseReader.MarksVideoLoss;
                                if (coll != null)
                                {
                                    for (int i = 0; i < coll.Count; i++)
                                    {
                                        insertCoordinates(bmVideoLoss, ((TLMark)coll[i]).TimeInterval.StartUTCMsec2000, ((TLMark)coll[i]).TimeInterval.EndUTCMsec2000);
                                    }
                                }
                            }
                            if ((tlArea.TLAppearanceProvider.TimelineSearchFilter & MarkTypes.NormalRecording) == MarkTypes.NormalRecording) 
                            {
                                coll = ((TLTrack)(lines[l].Tracks[t])).DatabaseReader.MarksVideoSignal;
                                if (coll != null)
                                {
                                    for (int i = 0; i < coll.Count; i++)
                                    {
                                        insertCoordinates(bmVideoSignal, ((TLMark)coll[i]).TimeInterval.StartUTCMsec2000, ((TLMark)coll[i]).TimeInterval.EndUTCMsec2000);
                                    }
                                }
                            }
                            if ((tlArea.TLAppearanceProvider.TimelineSearchFilter & MarkTypes.NormalRecording) == MarkTypes.NormalRecording) 
                            {
                                coll = ((TLTrack)(lines[l].Tracks[t])).DatabaseReader.MarksAudioRecorded;
                                if (coll != null)
                                {
                                    for (int i = 0; i < coll.Count; i++)
                                    {
                                        insertCoordinates(bmAudioRecorded, ((TLMark)coll[i]).TimeInterval.StartUTCMsec2000, ((TLMark)coll[i]).TimeInterval.EndUTCMsec2000);
                                    }
                                }
                            }
                            if ((tlArea.TLAppearanceProvider.TimelineSearchFilter & MarkTypes.InputAlarmRecording) == MarkTypes.InputAlarmRecording) 
                            {
                                coll = ((TLTrack)(lines[l].Tracks[t])).DatabaseReader.MarksContact;
                                if (coll != null)
                                {
                                    for (int i = 0; i < coll.Count; i++)
                                    {
                                        insertCoordinates(bmContact, ((TLMark)coll[i]).TimeInterval.StartUTCMsec2000, ((TLMark)coll[i]).TimeInterval.EndUTCMsec2000);
                                    }
                                }
                            }
                            if ((tlArea.TLAppearanceProvider.TimelineSearchFilter & MarkTypes.NoRecording) == MarkTypes.NoRecording) 
                            {
                                coll = ((TLTrack)(lines[l].Tracks[t])).DatabaseReader.MarksNone;
                                if (coll != null)
                                {
                                    for (int i = 0; i < coll.Count; i++)
                                    {
                                        insertCoordinates(bmNone, ((TLMark)coll[i]).TimeInterval.StartUTCMsec2000, ((TLMark)coll[i]).TimeInterval.EndUTCMsec2000);
                                    }
                                }
                            }
                            if ((tlArea.TLAppearanceProvider.TimelineSearchFilter & MarkTypes.Offline)== MarkTypes.Offline)
                            {
                                coll = ((TLTrack)(lines[l].Tracks[t])).DatabaseReader.MarksOffline;
                                if (coll != null)
                                {
                                    for (int i = 0; i < coll.Count; i++)
                                    {
                                        insertCoordinates(bmOffline, ((TLMark)coll[i]).TimeInterval.StartUTCMsec2000, ((TLMark)coll[i]).TimeInterval.EndUTCMsec2000);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The second pass takes the user marks attached to each line, gated by the display
            // Filter.
            MarkTypes tlf = tlArea.TLAppearanceProvider.Filter;
            if (lines != null)
            {
                for (int l = 0; l < lines.Count; l++)
                {
                    // ------------------------------------------------------------------------------------------------------
                    // User marks
                    // atomarer ort -  reihenfolge beachten!!!
                    // ------------------------------------------------------------------------------------------------------
                    IMarkCollection line_marks = lines[l].Marks;
                    if (line_marks != null)
                        for (int i = 0; i < line_marks.Count; i++)
                        {
                            // Entries that are not TLMark are skipped.
                            TLMark m = line_marks[i] as TLMark;
                            if (m != null)
                            {
                                // This else-if chain puts a mark with several type flags only into
                                // the first matching category (motion, input alarm, video loss,
                                // bookmark, clipmark, protected, offline, accentuation). If that
                                // category is filtered out, the mark is not drawn at all, so
                                // changing the order changes the result.
                                if ((m.Type & MarkTypes.MotionRecording) == MarkTypes.MotionRecording)
                                {
                                    if ((tlf & MarkTypes.MotionRecording) == MarkTypes.MotionRecording)
                                        insertCoordinates(bmMotion, m.TimeInterval.StartUTCMsec2000, m.TimeInterval.EndUTCMsec2000);
                                }
                                else
                                    if ((m.Type & MarkTypes.InputAlarmRecording) == MarkTypes.InputAlarmRecording)
                                    {
                                        if ((tlf & MarkTypes.InputAlarmRecording) == MarkTypes.InputAlarmRecording)
                                            insertCoordinates(bmRelay, m.TimeInterval.StartUTCMsec2000, m.TimeInterval.EndUTCMsec2000);
                                    }
                                    else
                                        if ((m.Type & MarkTypes.VideoLossRecording) == MarkTypes.VideoLossRecording)
                                        {
                                            if ((tlf & MarkTypes.VideoLossRecording) == MarkTypes.VideoLossRecording)
                                                insertCoordinates(bmVideoLoss, m.TimeInterval.StartUTCMsec2000, m.TimeInterval.EndUTCMsec2000);
                                        }
                                        else
                                            if ((m.Type & MarkTypes.Bookmark) == MarkTypes.Bookmark)
                                            {
                                                if ((tlf & MarkTypes.Bookmark) == MarkTypes.Bookmark)
                                                {
                                                    ((ITime64)m.TimeInterval.End).UTC = ((ITime64)m.TimeInterval.Start).UTC;
                                                    insertCoordinates(bmBookmarks, m.TimeInterval.StartUTCMsec2000, m.TimeInterval.EndUTCMsec2000);
                                                }
                                            }
                                            else
                                                if ((m.Type & MarkTypes.Clipmark) == MarkTypes.Clipmark)
                                                {
                                                    if ((tlf & MarkTypes.Clipmark) == MarkTypes.Clipmark)
                                                        insertCoordinates(bmClipmarks, m.TimeInterval.StartUTCMsec2000, m.TimeInterval.EndUTCMsec2000);
                                                }
                                                else
                                                    if ((m.Type & MarkTypes.Protected) == MarkTypes.Protected)
                                                    {
                                                        if ((tlf & MarkTypes.Protected) == MarkTypes.Protected)
                                                            insertCoordinates(bmProtected, m.TimeInterval.StartUTCMsec2000, m.TimeInterval.EndUTCMsec2000);
                                                    }
                                                    else
                                                        if ((m.Type & MarkTypes.Offline) == MarkTypes.Offline)
                                                        {
                                                            if ((tlf & MarkTypes.Offline) == MarkTypes.Offline)
                                                                insertCoordinates(bmOffline, m.TimeInterval.StartUTCMsec2000, m.TimeInterval.EndUTCMsec2000);
                                                        }
                                                        else
                                                            if ((m.Type & MarkTypes.Accentuation)==MarkTypes.Accentuation)
                                                            {
                                                                if ((tlf & MarkTypes.Accentuation) == MarkTypes.Accentuation)
                                                                {
                                                                    insertCoordinates(bmAccentuation, m.TimeInterval.StartUTCMsec2000, m.TimeInterval.EndUTCMsec2000);
                                                                    m_containsAccentuation = true;
                                                                }
                                                            }
                            }
                        }
                    // Bookmarks held in each track's HopBuffer are added as well, each one as a
                    // single column at its start time.
                    if ((tlf & MarkTypes.Bookmark) == MarkTypes.Bookmark)
                    {
                        for (int t = 0; t < lines[l].Tracks.Count; t++)
                        {
                            IMarkCollection buffer = ((TLTrack)(lines[l].Tracks[t])).DatabaseReader.HopBuffer;
                            for (int i = 0; i < buffer.Count; i++)
                            {
                                IMark m = buffer[i];
                                if ((m.Type & MarkTypes.Bookmark) == MarkTypes.Bookmark)
                                {
                                    insertCoordinates(bmBookmarks, m.TimeInterval.StartUTCMsec2000, m.TimeInterval.StartUTCMsec2000);
                                }
                            }
                        }
                    }
                }
            }
            // Motion columns stay set only where video was also recorded, so motion without a
            // recording is not drawn.
            combineAND(bmMotion, bmVideoRecorded);

        }

        //color mark (eg bookmark)
        private void insertCoordinates(byte[] array, ulong StartUTCMsec2000, ulong EndUTCMsec2000)
        {
            // A zero xFactor comes from a zero-length visible range; returning here avoids a
            // division by zero.
            if (xFactor == 0)
            {
                return;
            }
            //return if end if before start
			if (start > EndUTCMsec2000)
				return;
			// Marks that end before the visible start are dropped before the unsigned subtraction.
			// A mark that starts earlier is clamped to column 0. With start 1,000,000 and xFactor
			// 6000, a mark from 1,030,000 to 1,060,000 sets columns 5 to 10.
			int indexEnd = (int)((EndUTCMsec2000 - start) / xFactor);
			int indexStart = start > StartUTCMsec2000 ? 0 : (int)((StartUTCMsec2000 - start) / xFactor);

            // The end index is inclusive, and both loops stop at the array length, so marks
            // reaching past the visible end are cut at the last column.
            if (indexStart < 0 && indexEnd >= 0)
                for (int i = 0; i <= indexEnd; i++)
                {
                    if (i >= array.Length)
                        break;
                    array[i] = 1;
                }
            else
                if(indexStart >= 0 && indexEnd >= 0)
                    for ( int i = indexStart; i <= indexEnd; i++)
                    {
                        if (i >= array.Length)
                            break;
                        array[i] = 1;
                    }
        }

        //combine two arrays using AND
        private void combineAND(byte[] array1, byte[] array2)
		{
			// The result is written into array1; array2 is not changed.
			int commonLength = array1.Length < array2.Length ? array1.Length : array2.Length;

			for (int i = 0; i < commonLength; i++)
				array1[i] = (byte)(array1[i] & array2[i]);
		}

        private void TLAppearance_TimelineItemDimensionChanged()
        {
            // Item height plus a margin above and below; for example, a height of 20 with margin 4
            // gives 28.
            m_height = tlArea.TLAppearanceProvider.TimelineItemHeightValue + 2 * tlArea.TLAppearanceProvider.TimelineItemMarginValue;
        }

        #region file variables
        private System.Collections.ArrayList myControls = new System.Collections.ArrayList();
        // border for resizing helpers
        private DateTime leftBorder = DateTime.Now.ToUniversalTime().AddYears(-2);
        private DateTime leftBorderInit = DateTime.Now.ToUniversalTime().AddYears(-2);
        private DateTime rightBorder = DateTime.Now.ToUniversalTime().AddYears(2);
        private DateTime rightBorderInit = DateTime.Now.ToUniversalTime().AddYears(2);
        private System.Windows.Forms.ToolTip tooltip = new System.Windows.Forms.ToolTip();
        /// <summary>
        /// Area that supplies width, range, selection, time conversion and appearance; Rect and
        /// Invalidate are in its coordinates.
        /// </summary>
        internal TLArea tlArea;

        /// <summary>
        /// Vertical position of the item within the area; Rect and every shape in Paint are offset
        /// by it.
        /// </summary>
        public int m_top;
        public int m_height;

        /// <summary>
        /// These three values are written by Paint and read by insertCoordinates during the same
        /// paint.
        /// </summary>
        ulong start;
        ulong end;
        double xFactor;

        /// <summary>
        /// Lets Paint skip the accentuation pass when no such mark was drawn.
        /// </summary>
        bool m_containsAccentuation; // performance booster

       

        /// <summary>
        /// One byte per pixel column of the area, indexed by x and filled by buildCoordinates;
        /// insertCoordinates writes only 1.
        /// </summary>
        byte[] bmAudioRecorded = null; // 0,1,2
        byte[] bmContact = null; // 0,1
        byte[] bmNone = null; // 0,1
        byte[] bmSystem = null; // 0,1
        byte[] bmVideoSignal = null; // 0,1
        byte[] bmVideoRecorded = null; // 0,1
        byte[] bmMotion = null; // 0,1
        byte[] bmRelay = null; // 0,1
        byte[] bmVideoLoss = null; // 0,1
        byte[] bmBookmarks = null; // 0,1
        byte[] bmClipmarks = null; // 0,1
        byte[] bmProtected = null; // 0,1
        byte[] bmOffline = null; // 0,1
        byte[] bmAccentuation = null; // 0,1
        #endregion

    }
}
