/*
 * Draws a fixed-width card with a colored header, two or three dropdowns and a white warning strip
 * at the bottom, and reports edits, delete presses and drag moves to its owner through events. The
 * constructors stack the dropdowns below the header and size the card to fit them plus the strip.
 * Mouse-move tracking sets hover flags that mouse-down reads: holding the button on the header for
 * 200 ms starts a drag that carries this card, and a press over the top-right area raises
 * deleteClicked. Another card dropped here raises deleteRequested with the dragged card and this
 * card's index, and a value change in any dropdown raises changed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class Profile : UserControl
    {
        public DynComboBox CbRecording;
        public DynComboBox CbVCA;
        public DynComboBox CbSceneMode;

        /// <summary>
        /// Position this card reports through Index and in drops; a drop between two cards with the
        /// same index is refused, and Update resets it.
        /// </summary>
        private int m_index;
        /// <summary>
        /// Top-right area of the header, 3 rem wide, where the delete icon is drawn and where a
        /// press raises deleteClicked; set once in the constructor from the width at that time.
        /// </summary>
        private Rectangle m_hoverRect = Rectangle.Empty;
        /// <summary>
        /// Full-width header band; a press while hovering it starts the hold timer for dragging.
        /// </summary>
        private Rectangle m_headerRect = Rectangle.Empty;
        private readonly int m_headHeight = WinUtil.REM(2.0);
        public Color HeadColor = ColorScheme.GroupBoxHeaderColor;
        private bool m_headerHover;
        private bool m_deleteHover;
        private bool m_profileActive;
        private bool m_used;
        private bool m_duplicated;

        /// <summary>
        /// Delay between a press on the header and the start of the drag; mouse-up stops it, so a
        /// short click never drags.
        /// </summary>
        System.Timers.Timer m_mouseDownTimer = new System.Timers.Timer();
        public event Action<Profile> changed;
        /// <summary>
        /// Raised on drop with the dragged card and the index of the card it was dropped on.
        /// </summary>
        public event Action<Profile,int> deleteRequested;
        public event Action<Profile> deleteClicked;

        static int defaultWidh => WinUtil.REM(12.0);
        static int defaultMargin => WinUtil.REM_0_5;

        /// <summary>
        /// Height of the strip kept below the border for the warning text; every height computation
        /// adds it last.
        /// </summary>
        int WarnRectHeight = WinUtil.REM_1_5;
        FontInfo m_warnRectFont = IxdalinStyle.GetFontLabel();

        /// <summary>
        /// When false, the bottom strip shows a warning; the setter repaints only on a real change.
        /// </summary>
        public bool Used
        {
            get { return m_used; }
            set
            {
                if (m_used != value)
                {
                    m_used = value;
                    Invalidate();
                }
            }
        }

        public bool Duplicated
        {
            get { return m_duplicated; }
            set
            {
                if (m_duplicated != value)
                {
                    m_duplicated = value;
                    Invalidate();
                }
            }
        }

        static string tr(string text) => Translator.Translate("Scheduler:Profile", text);

        /// <summary>
        /// Builds the base card through the six-argument constructor, then adds the scene mode
        /// dropdown below VCA only when createSceneMode is true.
        /// </summary>
        public Profile(bool createSceneMode, Color color, int index, byte recordingProfile, byte vca,
            string recordingProfileValueMap, string vcaProfileMap, string sceneModeValueMap, byte sceneMode)
            : this(color, index, recordingProfile, vca, recordingProfileValueMap, vcaProfileMap)
        {
            if (createSceneMode)
                CreateSceneMode(sceneModeValueMap, sceneMode);
        }

        /// <summary>
        /// sceneModeValueMap and sceneMode are not passed on, so this card gets no scene mode
        /// dropdown and CbSceneMode stays null.
        /// </summary>
        public Profile(Color color, int index, byte recordingProfile, byte vca,
            string recordingProfileValueMap, string vcaProfileMap, string sceneModeValueMap, byte sceneMode)
            : this(color, index, recordingProfile, vca, recordingProfileValueMap, vcaProfileMap)
        { }

        public Profile(Color color, int index, byte recordingProfile, byte vca,
            string recordingProfileValueMap, string vcaProfileMap)
        {
            // Custom painting with double buffering; ResizeRedraw makes OnPaint run again after
            // any size change.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            HeadColor = color;
            BackColor = ColorScheme.GroupBoxBackColor;

            Margin = new Padding(defaultMargin, 0, 0, defaultMargin);
            Padding = new Padding(0);

            m_index = index;

            Cursor = HdpiCursor.SystemHandCursor;

            CbRecording = DynComboBoxBase<DropDownList>.GetClassInfo().CreateControl(null) as DynComboBox;
            CbVCA = DynComboBoxBase<DropDownList>.GetClassInfo().CreateControl(null) as DynComboBox;
            CbRecording.Control.TabIndex = 1;
            CbVCA.Control.TabIndex = 2;

            if (CbRecording.DControl != null)
                ((IIxdalinControl)CbRecording.DControl).Label = tr("Recording");
            if (CbVCA.DControl != null)
                ((IIxdalinControl)CbVCA.DControl).Label = tr("VCA");

            // Controls stack from the top: header, margin, Recording, margin, VCA. With a 32 px
            // header and an 8 px margin, Recording starts at 40.
            CbRecording.Control.Top = m_headHeight + defaultMargin;
            CbVCA.Control.Top = CbRecording.Control.Bottom + defaultMargin;

            CbRecording.Control.Left = CbVCA.Control.Left = defaultMargin;
            // Both dropdowns span the card width less one margin on each side.
            CbRecording.Control.Width = CbVCA.Control.Width = defaultWidh - 2 * defaultMargin;

            CbRecording.SetAttribute("valuemap", recordingProfileValueMap);
            CbRecording.ValueString = recordingProfile.ToString();
            CbVCA.SetAttribute("valuemap", vcaProfileMap);
            CbVCA.ValueString = vca.ToString();

            CbRecording.valueChanged += OnValueChanged;
            CbVCA.valueChanged += OnValueChanged;

            // Height is the bottom of VCA plus a margin plus the warning strip; CreateSceneMode
            // recomputes it when it adds a third dropdown.
            Size = new Size(defaultWidh, CbVCA.Control.Bottom + defaultMargin + WarnRectHeight);

            Controls.Add(CbRecording.Control);
            Controls.Add(CbVCA.Control);

            // Clicks on the dropdowns are raised again as clicks of this card through
            // ForwardClicks.
            CbRecording.Control.Click += ForwardClicks;
            CbVCA.Control.Click += ForwardClicks;

            MouseMove += Profile_MouseMove;
            MouseLeave += Profile_MouseLeave;
            MouseDown += OnMouseDown;
            MouseUp += OnMouseUp;

            // Both hit areas use the width set just above and are not recomputed when the card is
            // resized.
            m_headerRect = new Rectangle(0, 0, Width, m_headHeight);
            m_hoverRect = new Rectangle(Width - WinUtil.REM_3_0, 2, WinUtil.REM_3_0, m_headHeight);

            AllowDrop = true;
            DragEnter += OnDrag;
            DragOver += OnDrag;
            DragDrop += OnDrop;

            // SynchronizingObject makes Elapsed run on the UI thread, where DoDragDrop must be
            // called.
            m_mouseDownTimer.Interval = 200; //ms
            m_mouseDownTimer.Elapsed += ElapsedEventHandler;
            m_mouseDownTimer.SynchronizingObject = this;
        }

        private void Profile_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Move;
        }

        /// <summary>
        /// Reads the dragged card using its type as key; data that holds no Profile yields null and
        /// is ignored. A drop onto a card with the same index does nothing; otherwise
        /// deleteRequested hands the owner the dragged card and this card's index.
        /// </summary>
        private void OnDrop(object sender, DragEventArgs e)
        {
            var p = (Profile)e.Data.GetData(GetType());

            if (p == null)
                return;

            if (p.m_index == m_index)
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            e.Effect = DragDropEffects.Move;

            if (deleteRequested != null)
                deleteRequested(p, m_index);
        }

        /// <summary>
        /// Runs on DragEnter and DragOver and applies the same checks as OnDrop to set the cursor
        /// effect: Move for another card, None for a card with the same index, unchanged for other
        /// data.
        /// </summary>
        private void OnDrag(object sender, DragEventArgs e)
        {
            var p = (Profile) e.Data.GetData(GetType());

            if (p == null)
                return;

            if (p.m_index == m_index)
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            e.Effect = DragDropEffects.Move;
        }

        private void OnMouseUp(object sender, EventArgs e)
        {
            m_mouseDownTimer.Stop();
        }

        /// <summary>
        /// Stops the timer first, since it would otherwise fire again while the blocking DoDragDrop
        /// call runs, then drags this card stored under its own type, the key OnDrag and OnDrop
        /// read.
        /// </summary>
        private void ElapsedEventHandler(object sender, System.Timers.ElapsedEventArgs e)
        {
            m_mouseDownTimer.Stop();

            var p = new DataObject();
            p.SetData(GetType(), this);
            DoDragDrop(p, DragDropEffects.All);
        }

        /// <summary>
        /// Both checks run on one press; in the top-right area both flags are true, so the drag
        /// timer starts and deleteClicked is raised. Stop before Start makes the 200 ms count from
        /// this press.
        /// </summary>
        private void OnMouseDown(object sender, EventArgs e)
        {
            if (m_headerHover)
            {
                m_mouseDownTimer.Stop();
                m_mouseDownTimer.Start();
            }
            if (m_deleteHover && deleteClicked != null)
                deleteClicked(this);
        }

        /// <summary>
        /// Clears hover so the delete icon loses its highlight when the pointer leaves the card.
        /// </summary>
        private void Profile_MouseLeave(object sender, EventArgs e)
        {
            m_headerHover = false;
            DeleteHover = false;
        }

        private void Profile_MouseMove(object sender, MouseEventArgs e)
        {
            m_headerHover = m_headerRect.Contains(e.Location);
            DeleteHover = m_hoverRect.Contains(e.Location);
        }

        /// <summary>
        /// Counts the Profile controls among the parent's children; with exactly one the card
        /// cannot be deleted. A card without a parent counts as deletable.
        /// </summary>
        private bool CanDelete
        {
            get {
                // Check if this is the only profile
                if (Parent != null)
                {
                    int count = 0;
                    foreach (Control c in Parent.Controls)
                        if (c is Profile)
                            count++;

                    if (count == 1)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Forced to false while deletion is not allowed, so for the last card the icon never
        /// highlights and OnMouseDown never raises deleteClicked.
        /// </summary>
        public bool DeleteHover {
            get { return m_deleteHover; }
            set {
                if (m_deleteHover != value)
                {
                    // If we cannot delete this profile, disallow hover rectangle
                    if (value && !CanDelete)
                        value = false;

                    m_deleteHover = value;
                    Invalidate();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            CbRecording.Control.Click -= ForwardClicks;
            CbVCA.Control.Click -= ForwardClicks;
            MouseMove -= Profile_MouseMove;
            MouseLeave -= Profile_MouseLeave;
            Click -= OnMouseDown;
        }

        /// <summary>
        /// base.OnClick raises this card's Click event with the child's event arguments.
        /// </summary>
        private void ForwardClicks(object sender, EventArgs args)
        {
            base.OnClick(args);
        }

        /// <summary>
        /// Adds a third dropdown under VCA and grows the card by its height plus a margin, keeping
        /// the warning strip at the bottom; it needs the VCA dropdown already placed by the base
        /// constructor.
        /// </summary>
        private void CreateSceneMode(string sceneModeValueMap, byte sceneMode)
        {
            CbSceneMode = DynComboBoxBase<DropDownList>.GetClassInfo().CreateControl(null) as DynComboBox;
            CbSceneMode.Control.TabIndex = 3;

            if (CbSceneMode.DControl != null)
                ((IIxdalinControl)CbSceneMode.DControl).Label = tr("Scene mode");

            CbSceneMode.Control.Top = CbVCA.Control.Bottom + defaultMargin;

            CbSceneMode.Control.Left = defaultMargin;
            CbSceneMode.Control.Width = defaultWidh - 2 * defaultMargin;

            Size = new Size(Size.Width, CbSceneMode.Control.Bottom + defaultMargin + WarnRectHeight);

            CbSceneMode.SetAttribute("valuemap", sceneModeValueMap);
            CbSceneMode.ValueString = sceneMode.ToString();

            CbSceneMode.valueChanged += OnValueChanged;

            Controls.Add(CbSceneMode.Control);
            CbSceneMode.Control.Click += ForwardClicks;
        }

        /// <summary>
        /// Refreshes index and selections in place; cameraMode goes to the scene mode dropdown only
        /// when one exists.
        /// </summary>
        public void Update(int index, byte recordingProfile, byte vca, int cameraMode)
        {
            m_index = index;
            CbVCA.ValueString = vca.ToString();
            CbRecording.ValueString = recordingProfile.ToString();
            if ( CbSceneMode != null )
                CbSceneMode.ValueString = cameraMode.ToString();
            Invalidate();
        }

        public int Index
        {
            get { return m_index; }
        }

        /// <summary>
        /// The setter repaints on every assignment; OnPaint uses the flag for a light gray fill and
        /// a 2 px blue border.
        /// </summary>
        public bool Selected
        {
            get{return m_profileActive;}
            set
            {
                m_profileActive = value;
                Invalidate();
            }
        }
        void OnValueChanged(IDynControl idc)
        {
            if (changed != null)
                changed(this);
        }

        static Font m_iconFont;
        /// <summary>
        /// Shared by all cards and created on first use.
        /// </summary>
        static Font IconFont => m_iconFont ?? (m_iconFont = new Font(IxdalinFonts.Icons, WinUtil.ICON_SIZE, FontStyle.Regular, GraphicsUnit.Pixel));

        /// <summary>
        /// Paints in this order: background, header band with a dark bottom line, delete icon when
        /// allowed, border around all but the warning strip, then the strip.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            g.Clear(m_profileActive ? IxdalinColors.IxdalinGray10 : ColorScheme.GroupBoxBackColor);

            using (SolidBrush brush = new SolidBrush(HeadColor))
            {
                using (SolidBrush darkBrush = new SolidBrush(IxdalinColors.IxdalinGray75))
                {
                    using (Pen pen = new Pen(darkBrush))
                    {
                        g.FillRectangle(brush, 0, 0, Width, m_headHeight);
                        g.DrawLine(pen, new Point(0, m_headHeight - 1), new Point(Width, m_headHeight - 1));

                        var borderColor = m_profileActive ? IxdalinColors.IxdalinBlue50 : IxdalinColors.IxdalinGray75;
                        var borderThickness = m_profileActive ? 2 : 1;

                        if (CanDelete)
                        {
                            using (SolidBrush deleteBrush = new SolidBrush(DeleteHover ? IxdalinColors2.IxdalinLightBlue : IxdalinColors2.IxdalinWhite))
                            {
                                g.DrawString("\xE118", IconFont, deleteBrush, m_hoverRect, new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Near });
                            }
                        }
                        ControlPaint.DrawBorder(e.Graphics, new Rectangle(0, 0, Width, Height - WarnRectHeight),
                            borderColor, borderThickness, ButtonBorderStyle.Solid,//left
                            borderColor, borderThickness, ButtonBorderStyle.Solid,//top
                            borderColor, borderThickness, ButtonBorderStyle.Solid,//right
                            borderColor, borderThickness, ButtonBorderStyle.Solid);//bottom
                    }
                }
            }
            using (SolidBrush b = new SolidBrush(IxdalinColors.IxdalinWhite))
            {
                int y = Height - WarnRectHeight;
                g.FillRectangle(b, 0, y, Width, WarnRectHeight);
                // A warning appears when unused, duplicated or both; with both, the two translated
                // texts are joined by a comma, as in "Not used, Duplicated".
                if (!Used || Duplicated)
                {
                    using (var p = new Pen(IxdalinColors2.IxdalinYellow_Warning))
                        g.DrawLine(p, new Point(0, y), new Point(Width, y));

                    var msg = string.Empty;
                    if (!Used)
                    {
                        msg = tr("Not used");
                    }
                    if (Duplicated)
                    {
                        if (msg.Length > 0)
                            msg += ", ";
                        msg += tr("Duplicated");
                    }
                    IxdalinStyle.RenderValidationMessage(msg,
                        y + WinUtil.REM_0_125, e.Graphics, IxdalinColors2.IxdalinYellow_Warning, IxdalinColors.IxdalinWhite,
                        m_warnRectFont, WinUtil.REM_0_5);
                }
            }
        }
    }
}
