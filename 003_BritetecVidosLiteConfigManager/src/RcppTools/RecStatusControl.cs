/*
 * Shows a recording status either as a single icon or as a grid of LEDs, driven by a
 * RecordingStatusLogic instance that the control creates, owns and passes itself to. The logic
 * supplies the display mode, icon name, tooltip text, LED layout and colour palette, and the
 * control only renders them. SetIcon, OnStatusReadGUI, OnReadDoneParent and OnSpanSwitchDoneParent
 * do their UI work through BeginInvoke and do nothing when no window handle exists. A one-second
 * timer, started by Start and halted by Stop, asks the logic to CheckStatus every sixth tick while
 * its Update flag is set. Mouse clicks and releases on the LED bar are raised again as this
 * control's own events.
 */
using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using System.Drawing;
using Design = Britetec.VidosLite.ConfigManager.Design;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class RecStatusControl : UserControl, IRecordingStatusControl
    {
        private RecordingStatusLogic m_recordingStatusLogic = new RecordingStatusLogic(); // Pass the control to the logic to allow access to the DisplayMode

        private PictureBox m_iconBox;
        private LedBar m_ledBar;
		public event ControlMouseEventHandler controlMouseClick;
        public event ControlMouseEventHandler controlMouseUp;

        /// <summary>
        /// The child that currently carries the tooltip and anchors shown balloons; it starts as
        /// the icon box and is switched by DisplayModeParent.
        /// </summary>
        private Control m_currentGuiControl;

        private ToolTip m_toolTip;
        /// <summary>
        /// Drives periodic repaints and status checks; it is created in the constructor but only
        /// runs between Start and Stop.
        /// </summary>
        private Timer m_timer;

        public delegate void ControlMouseEventHandler(object sender, MouseEventArgs e);

        private void InitializeComponent()
        {
            this.m_iconBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.m_iconBox)).BeginInit();
            this.SuspendLayout();
            // 
            // m_iconBox
            // 
            this.m_iconBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_iconBox.Location = new System.Drawing.Point(0, 0);
            this.m_iconBox.Name = "m_iconBox";
            this.m_iconBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.m_iconBox.Size = new System.Drawing.Size((int)(Design.IxdalinStyle2018.Scale.WinScale * 32), (int)(Design.IxdalinStyle2018.Scale.WinScale * 32));
            this.m_iconBox.TabIndex = 0;
            this.m_iconBox.TabStop = false;
            // 
            // RecStatusControl
            // 
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.m_iconBox);
            this.Name = "RecStatusControl";
            this.Size = new System.Drawing.Size((int)(Design.IxdalinStyle2018.Scale.WinScale * 33), (int)(Design.IxdalinStyle2018.Scale.WinScale * 33));
            ((System.ComponentModel.ISupportInitialize)(this.m_iconBox)).EndInit();
            this.ResumeLayout(false);

        }

        // What the GUI should choose
        public DisplayModeEn DisplayModeParent
        {
            // The assigned value is not read; the visible child is chosen from the logic's
            // DisplayMode, and any other mode leaves visibility and m_currentGuiControl as they
            // were.
            set {
                switch (m_recordingStatusLogic.DisplayMode)
                {
                    case DisplayModeEn.Icon:
                        m_ledBar.Visible = false;
                        m_iconBox.Visible = true;
                        m_currentGuiControl = m_iconBox;
                        break;
                    case DisplayModeEn.LedBar:
                        m_ledBar.Visible = true;
                        m_iconBox.Visible = false;
                        m_currentGuiControl = m_ledBar;
                        break;
                }
                // Re-attaches the tooltip text, because m_currentGuiControl may now be a different
                // child.
                SetTooltip();
            }
        }

        // Return logic class
        public RecordingStatusLogic Logic
        {
            get { return m_recordingStatusLogic; }
        }

        public RecStatusControl()
        {
            // The logic receives its parent before InitializeComponent, so it must not touch child
            // controls during SetParent.
            m_recordingStatusLogic.SetParent(this);

            InitializeComponent();

            //Initialize control used when user configures LED_BAR instead of Icon
            m_ledBar = new LedBar(m_recordingStatusLogic.LedColor[1]);
            m_ledBar.Top = 0;
            m_ledBar.Left = 0;
            m_ledBar.Width = Width;
            m_ledBar.Height = Height;
            // Anchored on all four sides so the bar keeps filling the control when the control is
            // resized; it starts hidden, so icon mode is the default.
            m_ledBar.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            m_ledBar.Visible = false;
            m_ledBar.MouseClick += m_ledBar_MouseClick;
            m_ledBar.MouseUp += m_ledBar_MouseUp;
           
            // Added after the icon box, so both children overlap at the origin and only visibility
            // decides which one is seen.
            Controls.Add(m_ledBar);

            m_currentGuiControl = m_iconBox;
            m_toolTip = new ToolTip();
            // Balloon style with a 6.5 second auto-pop; the empty title lets the first
            // SetToolTipTitle call take effect.
            m_toolTip.IsBalloon = true;
            m_toolTip.AutoPopDelay = 6500;
            m_toolTip.ShowAlways = true;
            m_toolTip.ToolTipTitle = "";
            SetTooltip();
            // Subscribed after the first SetTooltip so that each later popup can resync stale
            // text.
            m_toolTip.Popup += M_toolTip_Popup;

            //Initialize and start timer with 1 second interval
            m_timer = new Timer();
            // Ticks every 1000 ms once started; see OnTick for how ticks turn into status checks.
            m_timer.Interval = 1000;
            m_timer.Tick += OnTick;

            // Shows the logic's initial icon before any status has been read.
            m_iconBox.Image = IconManager.GetImage(m_recordingStatusLogic.CurrentIconName, m_recordingStatusLogic.CurrentIconExt);

            m_iconBox.Disposed += OnPictureBoxDisposed;
        }

        private void SetTooltip()
        {
            m_toolTip.SetToolTip(this.m_currentGuiControl, m_recordingStatusLogic.ToolTipText);
        }

        private void SetTooltipIfNotSetOrShort()
        {
            // Empty logic text never overwrites an existing tooltip.
            if (!string.IsNullOrEmpty(m_recordingStatusLogic.ToolTipText))
            {
                // Text under 500 characters is always applied; longer text is applied only when
                // the control has no tooltip yet, otherwise it waits for the next popup resync.
                if (string.IsNullOrEmpty(m_toolTip.GetToolTip(this.m_currentGuiControl)) ||
                    m_recordingStatusLogic.ToolTipText.Length < 500)
                    SetTooltip();
            }
        }

        private void M_toolTip_Popup(object sender, PopupEventArgs e)
        {
            // Other controls sharing this ToolTip are ignored.
            if (e.AssociatedControl == this.m_currentGuiControl)
            {
                if (m_recordingStatusLogic.ToolTipText !=
                    m_toolTip.GetToolTip(e.AssociatedControl))
                {
                    // Brings the shown text up to date with the logic, which also covers long text
                    // that SetTooltipIfNotSetOrShort skipped.
                    SetTooltip();
                }
            }
        }

        private void OnTick(object sender, EventArgs e)
        {
            // With Fw40 set, the icon box repaints once per second.
            if (m_recordingStatusLogic.Fw40 && !m_iconBox.IsDisposed)
                m_iconBox.Invalidate();

            // Cnt is decremented on every tick; after a reset to 6 it reaches 0 on the sixth tick
            // (6→5→…→0), so CheckStatus runs about every six seconds while Update is true.
            if (m_recordingStatusLogic.Update && --m_recordingStatusLogic.Cnt <= 0)
            {
                m_recordingStatusLogic.Cnt = 6;
                m_recordingStatusLogic.CheckStatus();
            }
        }

        public void SetIcon()
        {
            // Only icon mode changes the image; in LED bar mode this call has no effect.
            if (m_recordingStatusLogic.DisplayMode == DisplayModeEn.Icon)
            {
                EventHandler iconAssignment = (a, b) =>
                {
                    switch (m_recordingStatusLogic.ImageId)
                    {
                        // The listed license states show the logic's named icon; every other
                        // ImageId falls back to the PictureBox ErrorImage.
                        case ImageId.NoValidLicense:
                        case ImageId.LicenseIssue:
                        case ImageId.LicenseInvalid:
                        case ImageId.NoLicense:
                            m_iconBox.Image = IconManager.GetImage(m_recordingStatusLogic.CurrentIconName, m_recordingStatusLogic.CurrentIconExt);
                            break;
                        default:
                            m_iconBox.Image = m_iconBox.ErrorImage;
                            break;
                    }
                    this.Invalidate();
                };
                // BeginInvoke needs a window handle, so calls before handle creation or after the
                // icon box is disposed are dropped rather than queued.
                if (this.IsHandleCreated && !m_iconBox.IsDisposed)
                    this.BeginInvoke(iconAssignment);
            }
        }

        private void OnPictureBoxDisposed(object sender, EventArgs e)
        {
            // Hides any balloon still open on the current control when the icon box goes away.
            m_toolTip.Hide(m_currentGuiControl);
        }

        public void ClearParent()
        {
            m_ledBar.Clear();
            m_toolTip.RemoveAll();
        }

        public void ClearParentControls()
        {
            m_ledBar.ClearVisibleLED();
            m_toolTip.RemoveAll();
        }

        public void InitLEDs(int ledCols, int ledRows)
        {
            // Create LEDs if num changed
            if ((m_recordingStatusLogic.LedCols != m_ledBar.LedCols) || (m_recordingStatusLogic.LedRows != m_ledBar.LedRows))
                m_ledBar.InitLEDs(m_recordingStatusLogic.LedCols, m_recordingStatusLogic.LedRows);
        }

        public void SetToolTipTitle(string title)
        {
            // Only the first non-empty title is kept; a call with an empty string leaves the title
            // free for the next call.
            if (m_toolTip.ToolTipTitle.Length == 0)
            {
                m_toolTip.ToolTipTitle = title;
            }
        }

        public void SetLED(int column, int row, Color color)
        {
            m_ledBar.SetLED(column, row, color);
        }

        public void OnStatusReadGUI(LedStatusEn ledStatusCumulative, int[,] outLeds)
        {
            if (m_recordingStatusLogic.DisplayMode == DisplayModeEn.LedBar)
            {
                EventHandler setLedBar = (a, b) =>
                {
                    try
                    {
                        // In cumulative mode a single LED at (0,0) takes the colour whose index is
                        // the cumulative status; a status beyond the palette leaves the LED
                        // unchanged.
                        if (m_recordingStatusLogic.CumulativeLED)
                        {
                            if (m_recordingStatusLogic.LedColor.Length > (byte)ledStatusCumulative)
                            {
                                m_ledBar.SetLED(
                                    0, 0,
                                    m_recordingStatusLogic.LedColor[(byte)ledStatusCumulative]
                                );
                            }

                        }
                        else
                        {
                            for (int col = 0; col < m_recordingStatusLogic.LedCols; col++)
                            {
                                for (int row = 0; row < m_recordingStatusLogic.LedRows; row++)
                                {
                                    // outLeds is indexed [row, col] while SetLED takes (col, row);
                                    // cells outside the array or with a colour index beyond the
                                    // palette are skipped, and a negative index throws and is
                                    // logged below.
                                    if (outLeds.GetLength(0) > row && 
                                        outLeds.GetLength(1) > col &&
                                        m_recordingStatusLogic.LedColor.Length > outLeds[row, col]
                                    )
                                    {
                                        m_ledBar.SetLED(
                                            col,
                                            row,
                                            m_recordingStatusLogic.LedColor[outLeds[row, col]]
                                        );
                                    }
                                }
                            }
                        }
                        m_ledBar.Refresh(); // Because we are really fast, we force a Refresh after each span
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are logged and not rethrown, so a bad status array does not
                        // break the UI thread callback.
                        CmLog.Log(
                            LoggingType.VIDEO_ERROR,
                            "RecStatusControl.OnStatusReadGUI: " + ex.Message.ToString()
                        );
                    }
                };
                // Same handle and dispose guard as SetIcon, applied to the LED bar.
                if (this.IsHandleCreated && !m_ledBar.IsDisposed)
                    this.BeginInvoke(setLedBar);
            }
        }

        /// <summary>
        /// Stop the update timer
        /// </summary>
        public void Stop()
        {
            m_timer.Stop();
        }

        /// <summary>
        /// Start the timer and check the status right away
        /// </summary>
        public void Start()
        {
            // Calling Start while the timer is already running does nothing, which avoids an extra
            // immediate check.
            if (!m_timer.Enabled)
            {
                // Resets the tick counter and checks the status at once instead of waiting for the
                // first ticks.
                m_recordingStatusLogic.Cnt = 0;
                m_recordingStatusLogic.CheckStatus();
                m_timer.Start();
            }
        }

        public void OnReadDoneParent()
        {
            // Once the control has lost or never had its handle, a completed read stops polling
            // instead of updating the tooltip.
            if (!IsHandleCreated || IsDisposed)
            {
                Stop();
            }
            else
                BeginInvoke(new Action(SetTooltipIfNotSetOrShort));
        }

        public void OnSpanSwitchDoneParent()
        {
            // Nothing is shown when the logic has tooltips disabled or when no UI is available to
            // show them.
            if (!IsHandleCreated || m_iconBox.IsDisposed || !m_recordingStatusLogic.ToolTipEnabled)
                return;

            Action showTooltip = () =>
            {
                // Shows the logic's notifier text for 3 seconds, placed at the centre of the icon
                // box's size even in LED bar mode.
                m_toolTip.Show(
                    m_recordingStatusLogic.ToolTipNotifier,
                    this.m_currentGuiControl,
                    (int)(m_iconBox.Width / 2.0f),
                    (int)(m_iconBox.Height / 2.0f),
                    3000
                );
            };

            BeginInvoke(showTooltip);
        }

        private void m_ledBar_MouseClick(object sender, MouseEventArgs e)
        {
            if (controlMouseClick != null)
            {
                // Raised with this control as sender, so subscribers see the RecStatusControl
                // rather than the inner LedBar.
                controlMouseClick(this, e);
            }
        }

        private void m_ledBar_MouseUp(object sender, MouseEventArgs e)
        {
            if (controlMouseUp != null)
            {
                controlMouseUp(this, e);
            }
        }

    }
}
