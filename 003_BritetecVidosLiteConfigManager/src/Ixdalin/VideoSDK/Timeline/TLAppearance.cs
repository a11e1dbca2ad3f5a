using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;
using Ixdalin.VideoSDK.GCALib;
using Ixdalin.VideoSDK.MediaDatabase;

namespace Ixdalin.VideoSDK.Timeline
{
    /// <summary>
    /// Structure which provide the appearance settings for a timeline.
    /// Created by Timeline.
    /// </summary>
    /// <seealso cref="Ixdalin.VideoSDK.Timeline.Timeline">Timeline</seealso>
    internal class TLAppearance
    {

        private const string prefix = "Ixdalin.VideoSDK.Timeline.Images.";
        private const string suffix = ".png";
        /// <summary>
        /// This image cache is shared by all instances and keyed by resource name without the
        /// namespace prefix.
        /// </summary>
        static Hashtable images = new Hashtable();

        /// <summary>
        /// This defaults to the assembly holding this class. Replacing it through ResourceAssembly
        /// redirects later image loads to another assembly's embedded resources.
        /// </summary>
        private static Assembly resourceAssembly = typeof(TLAppearance).Assembly;
        /// <summary>
        /// appearance changed event
        /// </summary>
        public delegate void AppearanceChangedEvent(TLAppearance appearance);

        /// <summary>
        /// Image changed event
        /// </summary>
        public delegate void ScrollbarImagesChangedEvent();

        /// <summary>
        /// TimelineItemDimensionChanged
        /// </summary>
        public delegate void TimelineItemDimensionChangedEvent();

        /// <summary>
        /// The default constructor
        /// </summary>
        public TLAppearance()
        {
            scrollbarBackColor = Color.FromArgb(71, 77, 91);
            scrollbarElements = new Hashtable();

            splitterEnabled = true;
            deviceAreaWidth = 100;
            splitterColor = Color.FromArgb(57, 63, 75);
            splitterWidth = 5;
            cameraAreaBackColor = Color.FromArgb(57, 63, 75);

            cameraAreaTextFont = new Font("Arial", 8.0f);
            // The bold font is built to match the regular camera font, as the CameraAreaTextFont
            // setter does later.
            cameraAreaTextFontBold = new Font(
                "Arial", 8.0f, FontStyle.Bold);
            cameraAreaTextColor = Color.White;
            cameraAreaTextBrush = new SolidBrush(cameraAreaTextColor);

            scaleBackColor = Color.FromArgb(57, 63, 75);
            // The background and ruler brushes are both derived from the scale back colour and are
            // rebuilt together by ScaleBackColor.
            backgroundBrush = new SolidBrush(scaleBackColor);
            rulerBackground = new SolidBrush(scaleBackColor);

            scaleForeColor = Color.FromArgb(128, 128, 128);
            rulerTickPen = new Pen(scaleForeColor);

            scaleTextFont = new Font("Arial", 8.0f);
            scaleTextColor = Color.White;
            rulerTextBrush = new SolidBrush(scaleTextColor);

            timelineAreaBackColor = Color.FromArgb(70, 78, 91);
            timelineAreabackGroudBrush = new SolidBrush(timelineAreaBackColor);

            // default value of timlineItem Height is small, 12
            timlineItemHeightDimension = Dimension.Small;
            // This must equal the Small height in TimlineItemHeightDimension, which is 12, so the
            // initial state matches setting Small.
            timelineItemHeightValue = 12;

            // default value of timlineItem Margin is small, 3
            timlineItemMarginDimension = Dimension.Small;
            // This must equal the Small margin in TimlineItemMarginDimension, which is 3.
            timelineItemMarginValue = 3;

            markColorNoRecording = Color.FromArgb(120, 125, 131);
            markBrushNoRecording = new SolidBrush(markColorNoRecording);

            // The default accentuation is the no-recording colour with alpha 185, the same rule
            // the MarkColorNoRecording setter applies.
            markColorAccentuation = Color.FromArgb(185, markColorNoRecording);
            markBrushAccentuation = new SolidBrush(markColorAccentuation);

            markColorNormalRecording = Color.FromArgb(161, 177, 181);
            markBrushNormalRecording = new SolidBrush(markColorNormalRecording);
            markPenNormalRecording = new Pen(markColorNormalRecording);

            markColorMotionRecording = Color.FromArgb(255, 219, 2);
            markBrushMotionRecording = new SolidBrush(markColorMotionRecording);
            markPenMotionRecording = new Pen(markColorMotionRecording);

            markColorInputAlarmRecording = Color.FromArgb(223, 0, 36);
            markPenInputAlarmRecording = new Pen(markColorInputAlarmRecording);
            markBrushInputAlarmRecording = new SolidBrush(markColorInputAlarmRecording);

            markColorVideoLossRecording = Color.FromArgb(0, 0, 0);
            markBrushVideoLossRecording = new SolidBrush(markColorVideoLossRecording);
            markPenVideoLossRecording = new Pen(markColorVideoLossRecording);

            markColorAudio = Color.Green;
            markBrushAudio = new SolidBrush(markColorAudio);

            markColorAtmPos = Color.Red;

            markColorBookmark = Color.Red;
            markBrushBookmark = new SolidBrush(markColorBookmark);

            markColorAudioGraph = Color.Red;
            markColorMotionGraph = Color.Red;
            markColorVcaGraph = Color.Red;

            markColorProtected = Color.Red;
            hatchStyle = HatchStyle.WideUpwardDiagonal;

            // The transparent background lets the underlying mark show between the hatch lines.
            markBrushProtected = new HatchBrush(hatchStyle, markColorProtected, Color.Transparent);

            markColorClipmark = Color.Green;
            markBrushClipmark = new SolidBrush(markColorClipmark);

            // Selection starts at alpha 128, matching the alpha the MarkColorSelection setter
            // forces on its brush.
            markColorSelection = Color.FromArgb(128, Color.Green);
            markBrushSelection = new SolidBrush(markColorSelection);

            // Default Color is markColorNormalRecording & markColorNoRecording
            markColorOffline = markColorNormalRecording;
            hatchStyleColorOffline = HatchStyle.LargeCheckerBoard;
            // The checkerboard alternates the normal-recording and no-recording colours.
            // MarkColorOffline starts equal to the normal-recording colour so the stored colour
            // matches this brush.
            markBrushOffline = new HatchBrush(hatchStyleColorOffline, markColorNormalRecording, markColorNoRecording);

            hairlineColor = Color.FromArgb(0, 255, 0);
            harilineBrush = new SolidBrush(hairlineColor);

            // Progress starts at alpha 128, matching what the ProgressColor setter forces.
            progressColor = Color.FromArgb(128, Color.Black);
            progressBrush = new SolidBrush(progressColor);

            filter = MarkTypes.All;

            // Scrollbar
            ScrollbarElements.Add(
                Ixdalin.VideoSDK.Timeline.ScrollbarElements.SliderDefaultTop, new System.Drawing.Bitmap(GetImage("vsb_slider_top_default.png"))
                );
            ScrollbarElements.Add(
                Ixdalin.VideoSDK.Timeline.ScrollbarElements.SliderDefaultMiddle, new System.Drawing.Bitmap(GetImage("vsb_slider_body_default.png"))
                );
            ScrollbarElements.Add(
                Ixdalin.VideoSDK.Timeline.ScrollbarElements.SliderDefaultBottom, new System.Drawing.Bitmap(GetImage("vsb_slider_bottom_default.png"))
                );
            ScrollbarElements.Add(
                Ixdalin.VideoSDK.Timeline.ScrollbarElements.SliderMouseOverTop, new System.Drawing.Bitmap(GetImage("vsb_slider_top_over.png"))
                );
            ScrollbarElements.Add(
                Ixdalin.VideoSDK.Timeline.ScrollbarElements.SliderMouseOverMiddle, new System.Drawing.Bitmap(GetImage("vsb_slider_body_over.png"))
                );
            ScrollbarElements.Add(
                Ixdalin.VideoSDK.Timeline.ScrollbarElements.SliderMouseOverBottom, new System.Drawing.Bitmap(GetImage("vsb_slider_bottom_over.png"))
                );
            ScrollbarElements.Add(
                Ixdalin.VideoSDK.Timeline.ScrollbarElements.SliderPressedTop, new System.Drawing.Bitmap(GetImage("vsb_slider_top_pressed.png"))
                );
            ScrollbarElements.Add(
                Ixdalin.VideoSDK.Timeline.ScrollbarElements.SliderPressedMiddle, new System.Drawing.Bitmap(GetImage("vsb_slider_body_pressed.png"))
                );
            ScrollbarElements.Add(
                Ixdalin.VideoSDK.Timeline.ScrollbarElements.SliderPressedBottom, new Bitmap(GetImage("vsb_slider_bottom_pressed.png"))
                );
            ScrollbarElements.Add(
                Ixdalin.VideoSDK.Timeline.ScrollbarElements.ButtonUp, new System.Drawing.Bitmap(GetImage("vsb_button_up.png"))
                );
            ScrollbarElements.Add(
                Ixdalin.VideoSDK.Timeline.ScrollbarElements.ButtonDown, new System.Drawing.Bitmap(GetImage("vsb_button_down.png"))
                );
        }

        /// <summary>
        /// This is static, so one call notifies scrollbar subscribers of all instances. The null
        /// check avoids invoking an event with no handlers, which would throw.
        /// </summary>
        public static void ThrowScrollbarImagesChanged()
        {
            if (null != ScrollbarImagesChanged)
                ScrollbarImagesChanged();
        }

        /// <summary>
        /// Event that is thrown when the appearance has been modified
        /// </summary>
        public event AppearanceChangedEvent AppearanceChanged;
        /// <summary>
        /// Static events are shared across all instances. Handlers stay attached until removed,
        /// independent of any one TLAppearance.
        /// </summary>
        public static event TimelineItemDimensionChangedEvent TimelineItemDimensionChanged;

        public static event ScrollbarImagesChangedEvent ScrollbarImagesChanged;

        public static Assembly ResourceAssembly
        {
            get { return resourceAssembly; }
            set { resourceAssembly = value; }
        }

        /// <summary>
        /// returns an Image from an embedded resource
        /// </summary>
        /// <param name="n">Name of the Image</param>
        /// <returns>Image-Object or null</returns>
        public static System.Drawing.Image GetImage(string n)
        {
            // Check if image is already loaded  
            if (images.Contains(n))
                return (Image)images[n];

            try
            {
                // Try to load image from the resource assembly
                Assembly assembly = ResourceAssembly;
                // GetManifestResourceStream returns null for an unknown name, and FromStream then
                // throws. The catch turns this into a null result. Failed names are not cached, so
                // every later call for them tries the load again.
                Image image = System.Drawing.Image.FromStream(assembly.GetManifestResourceStream(prefix + n));
                // Load succeeded, put image into image-List for further use 
                images.Add(n, image);
                return image;
            }
            catch
            {
                // Failed, return null
                return null;
            }
        }
        /// <summary>
        /// returns a list with all available Images in this class
        /// </summary>
        /// <returns>object[]-Array</returns>
        public static object[] GetImageList()
        {
            Assembly assembly = ResourceAssembly;
            // All manifest resources of the current resource assembly are listed, not only the
            // images.
            string[] resources = assembly.GetManifestResourceNames();
            ArrayList images = new ArrayList();
            // The prefix length, used to turn full manifest names into the short names passed to
            // GetImage.
            int preLength = prefix.Length;
            foreach (string resource in resources)
            {
                // Only the suffix is checked. The first prefix-length characters are cut off on
                // the assumption that every such resource starts with the prefix. The returned
                // names keep ".png", which is the form GetImage expects.
                if (resource.EndsWith(suffix))
                    images.Add(resource.Substring(preLength));
            }
            return images.ToArray();
        }

        private Color scrollbarBackColor;
        /// <summary>
        /// Gets or sets the color of the scrollbar background.
        /// </summary>
        /// <value>The color of the scrollbar background.</value>
        public Color ScrollbarBackColor
        {
            get { return scrollbarBackColor; }
            set
            {
                scrollbarBackColor = value;
                // Every setter ends by raising AppearanceChanged so the timeline redraws with the
                // new value.
                FireAppearanceChanged();
            }
        }

        private Hashtable scrollbarElements;
        /// <summary>
        /// Gets a list of scrollbar elements drawn on top of the
        /// scrollbar background.
        /// </summary>
        /// <value>The scrollbar elements.</value>
        public System.Collections.Hashtable ScrollbarElements
        {
            get
            {
                // The lock is released as soon as the reference is returned. Callers that
                // enumerate or modify the table do so outside it.
                lock (scrollbarElements)
                {
                    return scrollbarElements;
                }
            }
        }


        private bool splitterEnabled;

        /// <summary>
        /// Gets or sets if splitter between camera names and the timeline area is enabled.
        /// </summary>
        /// <value><c>true</c> if splitter is enabled; otherwise, <c>false</c>.</value>
        public bool SplitterEnabled
        {
            get
            {
                return this.splitterEnabled;
            }
            set
            {
                this.splitterEnabled = value;
                this.FireAppearanceChanged();
            }
        }


        private bool selectionEnabled;

        /// <summary>
        /// Gets or sets if user selection is enabled.
        /// </summary>
        /// <value><c>true</c> if selection is enabled; otherwise, <c>false</c>.</value>
        public bool SelectionEnabled
        {
            get
            {
                return this.selectionEnabled;
            }
            set
            {
                // Unlike the other settings, this setter raises no AppearanceChanged, so changing
                // it alone does not cause a redraw through this class.
                this.selectionEnabled = value;
            }
        }


        private int deviceAreaWidth;

        /// <summary>
        /// Gets or sets the width of the area where camera names are shown.
        /// </summary>
        /// <value>The name of the area width.</value>
        public int DeviceAreaWidth
        {
            get
            {
                return this.deviceAreaWidth;
            }
            set
            {
                this.deviceAreaWidth = value;
                this.FireAppearanceChanged();
            }
        }


        private Color splitterColor;

        /// <summary>
        /// Gets or sets the color of the splitter.
        /// </summary>
        /// <value>The color of the splitter.</value>
        public Color SplitterColor
        {
            get
            {
                return this.splitterColor;
            }
            set
            {
                this.splitterColor = value;
                this.FireAppearanceChanged();
            }
        }


        private int splitterWidth;

        /// <summary>
        /// Gets or sets the width of the splitter.
        /// </summary>
        /// <value>The width of the splitter.</value>
        public int SplitterWidth
        {
            get
            {
                return this.splitterWidth;
            }
            set
            {
                this.splitterWidth = value;
                this.FireAppearanceChanged();
            }
        }


        private Color cameraAreaBackColor;

        /// <summary>
        /// Gets or sets the background color of the camera area.
        /// </summary>
        /// <value>The color of the camera area back.</value>
        public Color CameraAreaBackColor
        {
            get
            {
                return this.cameraAreaBackColor;
            }
            set
            {
                this.cameraAreaBackColor = value;
                this.FireAppearanceChanged();
            }
        }


        private Font cameraAreaTextFont;

        /// <summary>
        /// Gets or sets the text font of the camera area.
        /// </summary>
        /// <value>The camera area text font.</value>
        public Font CameraAreaTextFont
        {
            get
            {
                return this.cameraAreaTextFont;
            }
            set
            {
                this.cameraAreaTextFont = value;
                // The bold variant is always rebuilt from the new font's name and size, so
                // CameraAreaTextFontBold stays in step with this font. The style of the passed
                // font is dropped in favour of Bold.
                this.cameraAreaTextFontBold = new Font(value.Name, value.Size, FontStyle.Bold);
                this.FireAppearanceChanged();
            }
        }

        private Font cameraAreaTextFontBold;
        /// <summary>
        /// Gets the bold text font of the camera area.
        /// </summary>
        /// <value>The camera area text font.</value>
        public Font CameraAreaTextFontBold
        {
            get { return this.cameraAreaTextFontBold; }
        }

        private Color cameraAreaTextColor;

        /// <summary>
        /// Gets or sets the text color of the camera area.
        /// </summary>
        /// <value>The color of the camera area text.</value>
        public Color CameraAreaTextColor
        {
            get
            {
                return this.cameraAreaTextColor;
            }
            set
            {
                this.cameraAreaTextColor = value;
                // A new brush replaces the old one. Callers holding a previously fetched brush
                // keep painting the old colour, so brushes should be read from the getter at paint
                // time.
                this.cameraAreaTextBrush = new SolidBrush(value);
                this.FireAppearanceChanged();
            }
        }

        private Brush cameraAreaTextBrush;

        /// <summary>
        /// Gets the brush which is derived from the CameraAreaTextColor.
        /// </summary>
        /// <value>The camera area text brush.</value>
        public Brush CameraAreaTextBrush
        {
            get
            {
                return this.cameraAreaTextBrush;
            }
        }


        private Color scaleBackColor;

        /// <summary>
        /// Gets or sets the back color of the scale.
        /// </summary>
        /// <value>The color of the scale back.</value>
        public Color ScaleBackColor
        {
            get
            {
                return this.scaleBackColor;
            }
            set
            {
                this.scaleBackColor = value;
                // Both scale brushes are rebuilt from the same colour so the background and ruler
                // stay identical.
                this.backgroundBrush = new SolidBrush(value);
                this.rulerBackground = new SolidBrush(value);
                this.FireAppearanceChanged();
            }
        }


        private Brush backgroundBrush;
        /// <summary>
        /// Gets the background brush.
        /// </summary>
        /// <value>The background brush.</value>
        public Brush BackgroundBrush
        {
            get
            {
                return this.backgroundBrush;
            }
        }

        private Brush rulerBackground;

        /// <summary>
        /// Gets the back color of the ruler.
        /// </summary>
        /// <value>The ruler back.</value>
        public Brush RulerBackground
        {
            get
            {
                return this.rulerBackground;
            }
        }


        private Color scaleForeColor;

        /// <summary>
        /// Gets or sets the color of the scale fore.
        /// </summary>
        /// <value>The color of the scale fore.</value>
        public Color ScaleForeColor
        {
            get
            {
                return this.scaleForeColor;
            }
            set
            {
                this.scaleForeColor = value;
                // The tick pen follows the scale fore colour and is replaced on every change.
                this.rulerTickPen = new Pen(value);
                this.FireAppearanceChanged();
            }
        }


        private Pen rulerTickPen;

        /// <summary>
        /// Gets the pen for drawing the ruler tick.
        /// </summary>
        /// <value>The ruler tick pen.</value>
        public Pen RulerTickPen
        {
            get
            {
                return this.rulerTickPen;
            }
        }


        private Font scaleTextFont;

        /// <summary>
        /// Gets or sets the scale text font.
        /// </summary>
        /// <value>The scale text font.</value>
        public Font ScaleTextFont
        {
            get
            {
                return this.scaleTextFont;
            }
            set
            {
                this.scaleTextFont = value;
                this.FireAppearanceChanged();
            }
        }


        private Color scaleTextColor;

        /// <summary>
        /// Gets or sets the color of the scale text.
        /// </summary>
        /// <value>The color of the scale text.</value>
        public Color ScaleTextColor
        {
            get
            {
                return this.scaleTextColor;
            }
            set
            {
                this.scaleTextColor = value;
                this.rulerTextBrush = new SolidBrush(value);
                this.FireAppearanceChanged();
            }
        }


        private Brush rulerTextBrush;

        /// <summary>
        /// Gets the brush for drawing ruler texts.
        /// </summary>
        /// <value>The ruler text brush.</value>
        public Brush RulerTextBrush
        {
            get
            {
                return this.rulerTextBrush;
            }
        }

        private Color timelineAreaBackColor;

        /// <summary>
        /// Gets or sets the background color of the TimelineArea.
        /// </summary>
        /// <value>The background color of the TimelineArea.</value>
        public Color TimelineAreaBackColor
        {
            get
            {
                return this.timelineAreaBackColor;
            }
            set
            {
                this.timelineAreaBackColor = value;
                // The timeline area brush is always rebuilt from the new background colour.
                this.timelineAreabackGroudBrush = new SolidBrush(value);
                this.FireAppearanceChanged();
            }
        }

        private Brush timelineAreabackGroudBrush;

        /// <summary>
        /// Gets the backgroud brush.
        /// </summary>
        public Brush TimelineAreaBackGroudBrush
        {
            get { return this.timelineAreabackGroudBrush; }
        }


        private Dimension timlineItemHeightDimension;

        /// <summary>
        /// Gets or sets the timlineItem dimension for Normal, Small.
        /// </summary>
        /// <value>The TimelineItemHeightDimension.</value>
        public Dimension TimlineItemHeightDimension
        {
            get
            {
                return this.timlineItemHeightDimension;
            }
            set
            {
                this.timlineItemHeightDimension = value;
                // Only Normal and Small map to a height, 24 and 12. Any other Dimension value is
                // stored but leaves the previous height unchanged.
                switch (value)
                {
                    case Dimension.Big:
                        this.timelineItemHeightValue = 24;
                        break;
                    case Dimension.Small:
                        this.timelineItemHeightValue = 12;
                        break;
                }

                // The static dimension event fires before this instance's AppearanceChanged.
                // Because the event is static, subscribers of every TLAppearance instance are
                // notified, not just this one.
                if (null != TimelineItemDimensionChanged)
                    TimelineItemDimensionChanged();

                this.FireAppearanceChanged();
            }
        }


        private int timelineItemHeightValue;

        /// <summary>
        /// Gets the height of the timlineItem.
        /// </summary>
        /// <value>The TimelineItemHeightValue.</value>
        public int TimelineItemHeightValue
        {
            get
            {
                return this.timelineItemHeightValue;
            }
        }


        private Dimension timlineItemMarginDimension;

        /// <summary>
        /// Gets or sets the timlineItem Margin dimension for Normal, Small.
        /// </summary>
        /// <value>The TimelineItemMarginDimension.</value>
        public Dimension TimlineItemMarginDimension
        {
            get
            {
                return this.timlineItemMarginDimension;
            }
            set
            {
                this.timlineItemMarginDimension = value;
                switch (value)
                {
                    case Dimension.Big:
                        this.timelineItemMarginValue = 6;
                        break;
                    case Dimension.Small:
                        this.timelineItemMarginValue = 3;
                        break;
                }

                // The same ordering as the height setter applies: the static dimension event
                // first, then the instance event. Normal maps to 6 and Small to 3; other values
                // keep the old margin.
                if (null != TimelineItemDimensionChanged)
                    TimelineItemDimensionChanged();

                this.FireAppearanceChanged();
            }
        }


        private int timelineItemMarginValue;

        /// <summary>
        /// Gets the margin of the timlineItem.
        /// </summary>
        /// <value>The TimelineItemMarginValue.</value>
        public int TimelineItemMarginValue
        {
            get
            {
                return this.timelineItemMarginValue;
            }
        }


        private Color markColorNoRecording;

        /// <summary>
        /// Gets or sets the color of the mark that represents no recordings.
        /// </summary>
        /// <value>The color of the mark for no recording.</value>
        public Color MarkColorNoRecording
        {
            get
            {
                return this.markColorNoRecording;
            }
            set
            {
                this.markColorNoRecording = value;
                // The no-recording brush is replaced here. The offline brush, which also uses this
                // colour, is not.
                this.markBrushNoRecording = new SolidBrush(value);

                // The accentuation colour has no setter of its own. It is always derived here from
                // the no-recording colour with alpha forced to 185. For example, the default
                // (120,125,131) becomes ARGB(185,120,125,131), so both the colour and its brush
                // must be rebuilt together.
                this.markColorAccentuation = Color.FromArgb(185, value);
                this.markBrushAccentuation = new SolidBrush(this.markColorAccentuation);

                this.FireAppearanceChanged();
            }
        }


        private Brush markBrushNoRecording;

        /// <summary>
        /// Gets the brush for paint marks.
        /// </summary>
        /// <value>The mark brush.</value>
        public Brush MarkBrushNoRecording
        {
            get
            {
                return this.markBrushNoRecording;
            }
        }


        private Color markColorAccentuation;

        /// <summary>
        /// Gets the color mark the color accentuation.
        /// </summary>
        /// <value>The color accentuation</value>
        public Color MarkColorAccentuation
        {
            get
            {
                return this.markColorAccentuation;
            }
        }

        private Brush markBrushAccentuation;

        /// <summary>
        /// Gets the brush for paint the color accentuation.
        /// </summary>
        /// <value>The mark brush.</value>
        public Brush MarkBrushAccentuation
        {
            get
            {
                return this.markBrushAccentuation;
            }
        }


        private Color markColorNormalRecording;

        /// <summary>
        /// Gets or sets the color of the mark that represents normal recordings.
        /// </summary>
        /// <value>The color of the mark for normal recording.</value>
        public Color MarkColorNormalRecording
        {
            get
            {
                return this.markColorNormalRecording;
            }
            set
            {
                this.markColorNormalRecording = value;
                this.markBrushNormalRecording = new SolidBrush(value);
                this.markPenNormalRecording = new Pen(value);
                this.FireAppearanceChanged();
            }
        }


        private Pen markPenNormalRecording;

        /// <summary>
        /// Gets the pen for drawing normal recording lines.
        /// </summary>
        /// <value>The pen.</value>
        public Pen MarkPenNormalRecording
        {
            get
            {
                return this.markPenNormalRecording;
            }
        }


        private Brush markBrushNormalRecording;

        /// <summary>
        /// Gets the brush for drawing normal recording marks.
        /// </summary>
        /// <value>The mark brush.</value>
        public Brush MarkBrushNormalRecording
        {
            get
            {
                return this.markBrushNormalRecording;
            }
        }


        private Color markColorMotionRecording;

        /// <summary>
        /// Gets or sets the color of the mark that represents motion recordings.
        /// </summary>
        /// <value>The color of the mark for motion recording.</value>
        public Color MarkColorMotionRecording
        {
            get
            {
                return this.markColorMotionRecording;
            }
            set
            {
                this.markColorMotionRecording = value;
                this.markBrushMotionRecording = new SolidBrush(value);
                this.markPenMotionRecording = new Pen(value);
                this.FireAppearanceChanged();
            }
        }


        private Brush markBrushMotionRecording;
        /// <summary>
        /// Gets the brush for drawing motion recording marks.
        /// </summary>
        /// <value>The mark brush.</value>
        public Brush MarkBrushMotionRecording
        {
            get
            {
                return this.markBrushMotionRecording;
            }
        }


        private Pen markPenMotionRecording;

        /// <summary>
        /// Gets the pen for drawing motion recording lines.
        /// </summary>
        /// <value>The pen.</value>
        public Pen MarkPenMotionRecording
        {
            get
            {
                return this.markPenMotionRecording;
            }
        }


        private Color markColorInputAlarmRecording;

        /// <summary>
        /// Gets or sets the color of the mark that represents input alarm recordings.
        /// </summary>
        /// <value>The color of the mark for input alarm recording.</value>
        public Color MarkColorInputAlarmRecording
        {
            get
            {
                return this.markColorInputAlarmRecording;
            }
            set
            {
                this.markColorInputAlarmRecording = value;
                this.markPenInputAlarmRecording = new Pen(value);
                this.markBrushInputAlarmRecording = new SolidBrush(value);
                this.FireAppearanceChanged();
            }
        }


        private Pen markPenInputAlarmRecording;

        /// <summary>
        /// Gets the pen for drawing input alarm recording lines.
        /// </summary>
        /// <value>The pen.</value>
        public Pen MarkPenInputAlarmRecording
        {
            get
            {
                return this.markPenInputAlarmRecording;
            }
        }


        private Brush markBrushInputAlarmRecording;

        /// <summary>
        /// Gets the brush for drawing input alarm recording marks.
        /// </summary>
        /// <value>The mark brush.</value>
        public Brush MarkBrushInputAlarmRecording
        {
            get
            {
                return this.markBrushInputAlarmRecording;
            }
        }


        private Color markColorVideoLossRecording;

        /// <summary>
        /// Gets or sets the color of the mark that represents video loss.
        /// </summary>
        /// <value>The color of the mark for videoloss recording.</value>
        public Color MarkColorVideoLossRecording
        {
            get
            {
                return this.markColorVideoLossRecording;
            }
            set
            {
                this.markColorVideoLossRecording = value;
                this.markBrushVideoLossRecording = new SolidBrush(value);
                this.markPenVideoLossRecording = new Pen(value);
                this.FireAppearanceChanged();
            }
        }


        private Brush markBrushVideoLossRecording;

        /// <summary>
        /// Gets the brush for drawing video loss recording marks.
        /// </summary>
        /// <value>The mark brush.</value>
        public Brush MarkBrushVideoLossRecording
        {
            get
            {
                return this.markBrushVideoLossRecording;
            }
        }


        private Pen markPenVideoLossRecording;

        /// <summary>
        /// Gets the pen for drawing video loss recording lines.
        /// </summary>
        /// <value>The pen.</value>
        public Pen MarkPenVideoLossRecording
        {
            get
            {
                return this.markPenVideoLossRecording;
            }
        }


        private Color markColorAudio;

        /// <summary>
        /// Gets or sets the color of the mark that represent audio data.
        /// </summary>
        /// <value>The color of the mark for audio.</value>
        public Color MarkColorAudio
        {
            get
            {
                return this.markColorAudio;
            }
            set
            {
                this.markColorAudio = value;
                this.markBrushAudio = new SolidBrush(value);
                this.FireAppearanceChanged();
            }
        }


        private Brush markBrushAudio;

        /// <summary>
        /// Gets the brush for paint mark audio.
        /// </summary>
        /// <value>The mark brush.</value>
        public Brush MarkBrushAudio
        {
            get
            {
                return this.markBrushAudio;
            }
        }


        private Color markColorAtmPos;

        /// <summary>
        /// Gets or sets the color of the mark that represent ATMPOS data.
        /// </summary>
        /// <value>The color of the mark for ATM/POS.</value>
        public Color MarkColorAtmPos
        {
            get
            {
                return this.markColorAtmPos;
            }
            set
            {
                this.markColorAtmPos = value;
                // No brush is derived for this colour, so only the colour itself changes.
                this.FireAppearanceChanged();
            }
        }


        private Color markColorBookmark;

        /// <summary>
        /// Gets or sets the color of the bookmark mark.
        /// </summary>
        /// <value>The color of the mark for bookmark.</value>
        public Color MarkColorBookmark
        {
            get
            {
                return this.markColorBookmark;
            }
            set
            {
                this.markColorBookmark = value;
                this.markBrushBookmark = new SolidBrush(value);
                this.FireAppearanceChanged();
            }
        }


        private Brush markBrushBookmark;

        /// <summary>
        /// Gets the brush for paint mark bookmark.
        /// </summary>
        /// <value>The mark brush.</value>
        public Brush MarkBrushBookmark
        {
            get
            {
                return this.markBrushBookmark;
            }
        }


        private Color markColorAudioGraph;

        /// <summary>
        /// Gets or sets the color of the mark audio graph.
        /// </summary>
        /// <value>The color of the mark for audio graph.</value>
        public Color MarkColorAudioGraph
        {
            get
            {
                return this.markColorAudioGraph;
            }
            set
            {
                this.markColorAudioGraph = value;
                // This graph colour has no derived brush or pen.
                this.FireAppearanceChanged();
            }
        }


        private Color markColorMotionGraph;

        /// <summary>
        /// Gets or sets the color of the mark motion graph.
        /// </summary>
        /// <value>The color of the mark for motion graph.</value>
        public Color MarkColorMotionGraph
        {
            get
            {
                return this.markColorMotionGraph;
            }
            set
            {
                this.markColorMotionGraph = value;
                this.FireAppearanceChanged();
            }
        }


        private Color markColorVcaGraph;

        /// <summary>
        /// Gets or sets the color of the mark VCA graph.
        /// </summary>
        /// <value>The color of the mark for vca graph.</value>
        public Color MarkColorVcaGraph
        {
            get
            {
                return this.markColorVcaGraph;
            }
            set
            {
                this.markColorVcaGraph = value;
                this.FireAppearanceChanged();
            }
        }


        private Color markColorProtected;

        /// <summary>
        /// Gets or sets the color of the mark protected.
        /// </summary>
        /// <value>The color of the mark IsProtected</value>
        public Color MarkColorProtected
        {
            get
            {
                return this.markColorProtected;
            }
            set
            {
                this.markColorProtected = value;
                // The protected brush keeps the hatch style chosen in the constructor and a
                // transparent background; only its foreground changes.
                this.markBrushProtected = new HatchBrush(hatchStyle, value, Color.Transparent);
                this.FireAppearanceChanged();
            }
        }


        /// <summary>
        /// Provide a hatch style for the protected mark
        /// </summary>
        private HatchStyle hatchStyle;


        private Brush markBrushProtected;

        /// <summary>
        /// Gets the brush for paint mark protected.
        /// </summary>
        /// <value>The mark brush.</value>
        public Brush MarkBrushProtected
        {
            get
            {
                return this.markBrushProtected;
            }
        }


        private Color markColorClipmark;

        /// <summary>
        /// Gets or sets the color of the clip mark.
        /// </summary>
        /// <value>The color of the clip mark.</value>
        public Color MarkColorClipmark
        {
            get
            {
                return this.markColorClipmark;
            }
            set
            {
                this.markColorClipmark = value;
                this.markBrushClipmark = new SolidBrush(value);
                this.FireAppearanceChanged();
            }
        }


        private Brush markBrushClipmark;

        /// <summary>
        /// Gets the brush for paint mark clipmark.
        /// </summary>
        /// <value>The mark brush.</value>
        public Brush MarkBrushClipmark
        {
            get
            {
                return this.markBrushClipmark;
            }
        }


        private Color markColorOffline;

        /// <summary>
        /// Gets or sets the color of the offline mark.
        /// </summary>
        /// <value>The color of the offline mark.</value>
        public Color MarkColorOffline
        {
            get
            {
                return this.markColorOffline;
            }
            set
            {
                this.markColorOffline = value;
                // The offline hatch uses the offline colour as foreground and the current
                // no-recording colour as background. MarkColorNoRecording does not rebuild this
                // brush, so a later change there leaves the old background in place until this
                // property is set again.
                this.markBrushOffline = new HatchBrush(hatchStyleColorOffline, value, markColorNoRecording);
                this.FireAppearanceChanged();
            }
        }

        /// <summary>
        /// Provide a hatch style for the offline mark
        /// </summary>
        private HatchStyle hatchStyleColorOffline;

        private Brush markBrushOffline;

        /// <summary>
        /// Gets the brush for offline whole recording.
        /// </summary>
        /// <value>The mark brush.</value>
        public Brush MarkBrushOffline
        {
            get
            {
                return this.markBrushOffline;
            }
        }

        private Color markColorSelection;
        /// <summary>
        /// Gets or sets the color of the selected mark.
        /// </summary>
        /// <value>The color of the selected mark.</value>
        public Color MarkColorSelection
        {
            get
            {
                return this.markColorSelection;
            }
            set
            {
                this.markColorSelection = value;
                // Only the brush gets alpha 128. The stored colour keeps the caller's alpha, so
                // MarkColorSelection can differ from the colour actually painted. Setting opaque
                // Red paints ARGB(128,255,0,0) but reads back as opaque Red.
                this.markBrushSelection = new SolidBrush(Color.FromArgb(128, value));
                this.FireAppearanceChanged();
            }
        }


        private Brush markBrushSelection;

        /// <summary>
        /// Gets the brush for paint mark selection.
        /// </summary>
        /// <value>The mark brush.</value>
        public Brush MarkBrushSelection
        {
            get
            {
                return this.markBrushSelection;
            }
        }

        private Color hairlineColor;

        /// <summary>
        /// Gets or sets the color of hairline.
        /// </summary>
        /// <value>The color of hairline.</value>
        public Color HairlineColor
        {
            get
            {
                return this.hairlineColor;
            }
            set
            {
                this.hairlineColor = value;
                this.harilineBrush = new SolidBrush(value);
                this.FireAppearanceChanged();
            }
        }

        private Brush harilineBrush;

        /// <summary>
        /// Gets the brush for drawing hairline.
        /// </summary>
        /// <value>The hairline brush.</value>
        public Brush HarilineBrush
        {
            get
            {
                return this.harilineBrush;
            }
        }


        private Color progressColor;

        /// <summary>
        /// Gets or sets the color of progress.
        /// </summary>
        /// <value>The color of progress.</value>
        public Color ProgressColor
        {
            get
            {
                return this.progressColor;
            }
            set
            {
                // The stored colour is the input with alpha forced to 128, so the getter does not
                // return what was set. Setting Color.Black reads back as ARGB(128,0,0,0), and the
                // brush uses the same half-transparent value.
                this.progressColor = Color.FromArgb(128, value);
                this.progressBrush = new SolidBrush(this.progressColor);
                this.FireAppearanceChanged();
            }
        }


        private Brush progressBrush;

        /// <summary>
        /// The search filter is kept separately from the display filter. Both start at
        /// MarkTypes.All and both raise AppearanceChanged when set.
        /// </summary>
        private MarkTypes m_timelineSearchFilter = MarkTypes.All;

        /// <summary>
        /// Gets the brush for drawing progress.
        /// </summary>
        /// <value>The progressBrush brush.</value>
        public Brush ProgressBrush
        {
            get
            {
                return this.progressBrush;
            }
        }

        /// <summary>
        /// Gets or sets the timeline display filter.
        /// </summary>
        private MarkTypes filter = MarkTypes.All;
        /// <summary>
        /// The display filter selects which mark types are drawn. Setting it raises
        /// AppearanceChanged for a redraw.
        /// </summary>
        public MarkTypes Filter
        {
            get { return filter; }
            set
                {
                    filter = value;
                    FireAppearanceChanged();
                }
        }

        public MarkTypes TimelineSearchFilter
        {
            get { return m_timelineSearchFilter; }
            set
            {
                m_timelineSearchFilter = value;
                FireAppearanceChanged();
            }
        }

        /// <summary>
        /// initialize the Time64 Object from UTC.
        /// </summary>
        /// <param name="timeUTC">time in UTC.</param>
        public static Time64 getTime64(DateTime timeUTC)
        {
            // initialize the Time64 object from UTC

            Time64 time = new Time64();
            // The time is taken as UTC, so the caller must pass a UTC DateTime.
            time.UTC = timeUTC;
            return time;
        }

        /// <summary>
        /// Helper method for fireing the appearance change event
        /// </summary>
        private void FireAppearanceChanged()
        {
            // Invoking an event with no subscribers would throw NullReferenceException, so the
            // event is raised only when a handler is attached.
            if (null != this.AppearanceChanged)
            {
                this.AppearanceChanged(this);
            }
        }

    }
}
