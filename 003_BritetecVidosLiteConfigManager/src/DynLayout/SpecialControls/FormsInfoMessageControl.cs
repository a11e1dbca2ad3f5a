/*
 * Shows an info message as a centred caption over a message text, with an optional action button
 * placed beneath them. The item shown comes either from the temporary item filled in beforehand
 * or, through Init, from the parent tab control's item. Init also hooks the item's changed event
 * to Invalidate, and Dispose unhooks it. GetPreferredSize and OnPaint run the same vertical
 * layout, so the measured height, the painted text and the button position agree. Size and
 * location changes rerun that layout to move the button.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Britetec.VidosLite.ConfigManager.Resources.Devices;
    using Britetec.VidosLite.ConfigManager.Utility;

    public class FormsInfoMessageControl : Britetec.VidosLite.ConfigManager.Controls.Forms.UserControl, IInfoMessageControl
    {
        public InfoMessageItem InfoMessageItem
        {
            get
            {
                // Until an item is assigned, reads fall back to the temporary item, so
                // GetPreferredSize and OnPaint have text to measure before Init runs.
                if (m_infoMessageItem == null)
                {
                    return m_tmpImi;
                }
                return m_infoMessageItem;
            }
            set
            {
                // The item stores a reference back to this control before it becomes the current
                // item.
                value.m_targetcontrol = this;
                m_infoMessageItem = value;

                // Each listed icon value selects a 48x48 image from the appearance set; None and
                // any unlisted value clear the icon.
                switch (value.Icon)
                {
                    case InfoMessageIcon.Error:
                        InfoIcon = VdnAppearance.Appearance.GetImage("error_48x48.png");
                        break;

                    case InfoMessageIcon.Exclamation:
                        InfoIcon = VdnAppearance.Appearance.GetImage("warning_48x48.png");
                        break;

                    case InfoMessageIcon.Help:
                        InfoIcon = VdnAppearance.Appearance.GetImage("help_48x48.png");
                        break;

                    case InfoMessageIcon.Wrench:
                        InfoIcon = VdnAppearance.Appearance.GetImage("wrench_48x48.png");
                        break;

                    case InfoMessageIcon.SecureConnection:
                        InfoIcon = VdnAppearance.Appearance.GetImage("secureConnection_48x48.png");
                        break;

                    default:
                    case InfoMessageIcon.None:
                        InfoIcon = null;
                        break;
                }

                // The button is shown and labelled only when the item carries button text;
                // clicking it runs the item's ButtonAction.
                if (!string.IsNullOrEmpty(value.ButtonText))
                {
                    m_button.Visible = true;
                    m_button.Text = value.ButtonText;
                }

                // Raising the minimum size to the preferred size keeps the control tall enough for
                // the new caption, message and button, and the call also repositions the button.
                MinimumSize = GetPreferredSize(Size);
            }
        }

        public InfoMessageItem TmpImi
        {
            get
            {
                return m_tmpImi;
            }

            set
            {
                m_tmpImi = value;
            }
        }

        /// <summary>
        /// Starts as an empty item, so the getter's fallback returns null only if TmpImi is later
        /// set to null.
        /// </summary>
        private InfoMessageItem m_tmpImi = new InfoMessageItem();
        private InfoMessageItem m_infoMessageItem;
        private Image InfoIcon;

        /// <summary>
        /// Font sizes are given in pixels from the REM units, so text measurement works on the same
        /// scale as the REM margins and spacings.
        /// </summary>
        private Font CaptionFont = new Font(LayoutManagement.ColorScheme.DefaultFont, (float)WinUtil.REM_2, FontStyle.Regular, GraphicsUnit.Pixel);
        private Font MessageFont = new Font(LayoutManagement.ColorScheme.DefaultFont, (float)WinUtil.REM_1_25, FontStyle.Regular, GraphicsUnit.Pixel);
        private Font IconFont = new Font(IxdalinFonts.Icons, (float)WinUtil.ICON_SIZE, FontStyle.Regular, GraphicsUnit.Pixel);

        private SolidBrush sb = new SolidBrush(Color.White);

        private StringFormat CaptionFormat = new StringFormat();
        private IDynControl m_parent;

        private System.ComponentModel.Container components = null;
        private Design.IxdalinStyle2018.Button m_button;

        public FormsInfoMessageControl()
        {
            // Double buffering, with all painting done in WM_PAINT, avoids flicker when the
            // control is redrawn on each change event of the item.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = LayoutManagement.ColorScheme.InfoMessagBackgroundColor;

            InitializeComponent();

            CaptionFormat.Alignment = StringAlignment.Center;
            CaptionFormat.LineAlignment = StringAlignment.Near;
            CaptionFormat.Trimming = StringTrimming.None;
            // The starting minimum is 50 by 21 REM; the item setter later raises it to the
            // preferred size.
            MinimumSize = new Size(WinUtil.REM(50), WinUtil.REM(21));

            m_button.Click += OnbuttonClick;
        }

        protected override void OnPaddingChanged(EventArgs e)
        {
            base.OnPaddingChanged(e);

            // Any padding assigned from outside is forced back to zero; assigning an equal value
            // raises no further change event, so this does not recurse.
            this.Padding = new Padding(0);
        }

        protected override void OnMarginChanged(EventArgs e)
        {
            base.OnMarginChanged(e);

            // Margin is pinned to zero the same way as padding.
            this.Margin = new Padding(0);
        }

        /// <summary>
        /// Button calls the action of the info message
        /// </summary>
        private void OnbuttonClick(object sender, EventArgs e)
        {
            // Because the getter falls back to the temporary item, a click before Init runs that
            // item's action, if it has one.
            if (InfoMessageItem != null)
            {
                InfoMessageItem.ButtonAction?.Invoke();
            }
        }

        public FormsInfoMessageControl(IDynControl parent)
            : this()
        {
            m_parent = parent;
        }

#pragma warning disable RCS1201 // Use method chaining
        protected override void Dispose(bool disposing)
        {
            if (InfoMessageItem != null)
            {
                // Removes the item's reference to this control, so a later change on the item does
                // not invalidate a disposed control.
                InfoMessageItem.changed -= Invalidate;
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
#pragma warning restore RCS1201 // Use method chaining

        public void Reset()
        {
            // Clears every status flag on the owning dynamic control; without a parent it does
            // nothing.
            m_parent?.ClearStatus(ControlStatus.Any);
        }

        public void Init()
        {
            // The temporary item is used only when both its caption and message are non-empty;
            // otherwise the parent tab control's item is used if the parent chain provides one.
            if (TmpImi.Caption.Length > 0 && TmpImi.Message.Length > 0)
            {
                this.InfoMessageItem = TmpImi;
            }
            else if (m_parent != null)
            {
                LogicDynTabPage logicDynTabPage = m_parent.Info.IDynParentControl;
                if (logicDynTabPage != null)
                {
                    if (logicDynTabPage.DynTabControl.InfoMessageItem != null)
                    {
                        this.InfoMessageItem = logicDynTabPage.DynTabControl.InfoMessageItem;
                    }
                }
            }

            // Subscribes whichever item the getter now returns, which is the temporary item when
            // neither branch assigned one, so later changes to it repaint the control.
            InfoMessageItem.changed += Invalidate;
        }
        private void InitializeComponent()
        {
            m_button = new Design.IxdalinStyle2018.Button(ButtonStyle.ButtonType.InvertedPrimary, IxdalinStyle.Size.Tiny);
            SuspendLayout();
            // 
            // m_button
            // 
            m_button.Dock = DockStyle.None;
            m_button.Anchor = AnchorStyles.None;
            m_button.Location = new Point(100, 7);
            m_button.Name = "m_button";
            m_button.Size = new Size(183, 23);
            m_button.TabIndex = 1;
            m_button.AdjustSize = true;
            m_button.Visible = false;
            // 
            // InfoMessageControl
            // 
            Controls.Add(m_button);
            Name = "InfoMessageControl";
            Size = new Size(384, 480);
            ResumeLayout(false);
        }

        #region Layout and paint
        int TopMargin { get { return WinUtil.REM_2; } }
        int BottomMargin { get { return WinUtil.REM_2_5; } }
        /// <summary>
        /// Setter only: moving the button repaints the control when the button is shown.
        /// </summary>
        int ButtonTop
        {
            set
            {
                m_button.Top = value;
                if (m_button.Visible)
                {
                    this.Invalidate();
                }
            }
        }

        int SpaceBettwenHeaderAndContent { get { return WinUtil.REM_1; } }
        int SpaceBettwenContentAndButton { get { return WinUtil.REM_2; } }

        /// <summary>
        /// Measures caption and message at the text width, which is the control width minus 2 REM
        /// on each side, matching OnPaint. It adds the header gap and, if the button is shown, the
        /// button and its gap, then the top and bottom margins. The height grows to fit that total
        /// but is capped at 42 REM, and the cap wins even when the content is taller.
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            Size size = base.GetPreferredSize(proposedSize);

            // The control's own Graphics measures the text (a user32 window DC is not there under Mono).
            using (Graphics g = CreateGraphics())
            {
                SizeF headerSize = SizeF.Empty;
                SizeF contenSize = SizeF.Empty;

                headerSize = g.MeasureString(this.InfoMessageItem.Caption, CaptionFont, size.Width - WinUtil.REM_4, CaptionFormat);
                contenSize = g.MeasureString(this.InfoMessageItem.Message, MessageFont, size.Width - WinUtil.REM_4, CaptionFormat);

                int contentHeight = (int)headerSize.Height + SpaceBettwenHeaderAndContent + (int)contenSize.Height;
                if (m_button.Visible)
                {
                    contentHeight += m_button.Height + SpaceBettwenContentAndButton;
                }

                // Centres the content block in the current Height, not the proposed size; the
                // integer division drops any odd pixel. For example, Height 201 and content 86
                // give y = 57.
                float y = (Height - contentHeight) / 2;

                contentHeight = contentHeight + (TopMargin + BottomMargin);
                if (size.Height < contentHeight)
                {
                    size.Height = contentHeight;
                }
                if (size.Height > WinUtil.REM(42))
                {
                    size.Height = WinUtil.REM(42);
                }

                // The button goes below the message plus the content-to-button gap. For example,
                // with y = 57, a 30 px caption, a 16 px header gap, a 40 px message and a 32 px
                // button gap, ButtonTop becomes 175.
                y = y + headerSize.Height + SpaceBettwenHeaderAndContent + contenSize.Height + SpaceBettwenContentAndButton;

                ButtonTop = (int)Math.Floor(y);
            }

            return size;
        }

        protected override void OnClientSizeChanged(EventArgs e)
        {
            base.OnClientSizeChanged(e);

            // Called only for its side effect of moving the button to fit the new size; the
            // returned size is discarded.
            GetPreferredSize(this.Size);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            GetPreferredSize(this.Size);
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);

            // Location changes rerun the same layout to reposition the button.
            GetPreferredSize(this.Size);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Repeats the measurement from GetPreferredSize, so the painted text lines up with
            // where that method placed the button.
            SizeF headerSize = e.Graphics.MeasureString(this.InfoMessageItem.Caption, CaptionFont, this.Width - WinUtil.REM_4, CaptionFormat);
            SizeF contenSize = e.Graphics.MeasureString(this.InfoMessageItem.Message, MessageFont, this.Width - WinUtil.REM_4, CaptionFormat);

            int contentHeight = (int)headerSize.Height + SpaceBettwenHeaderAndContent + (int)contenSize.Height;
            if (m_button.Visible)
            {
                contentHeight += m_button.Height + SpaceBettwenContentAndButton;
            }

            float y = (this.Height - contentHeight) / 2;

            // The caption rectangle starts 2 REM from the left and runs to the bottom edge;
            // CaptionFormat centres the text horizontally and keeps it at the top of the
            // rectangle.
            RectangleF textRect = new RectangleF(WinUtil.REM_2, y, this.Width - WinUtil.REM_4, this.Height - y);
            e.Graphics.DrawString(this.InfoMessageItem.Caption, CaptionFont, sb, textRect, CaptionFormat);

            // The message starts one header-to-content gap below the measured caption height.
            y = y + headerSize.Height + SpaceBettwenHeaderAndContent;

            textRect = new RectangleF(textRect.Left, y, textRect.Width, this.Height - y);
            e.Graphics.DrawString(this.InfoMessageItem.Message, MessageFont, sb, textRect, CaptionFormat);
        }

        /// <inheritdoc/>
        event EventHandler Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces.IControl.TextChanged
        {
            // These explicit IControl members forward to the inherited Control members of the same
            // name, so code holding the interface acts directly on this control.
            add
            {
                TextChanged += value;
            }

            remove
            {
                TextChanged -= value;
            }
        }

        /// <inheritdoc/>
        event EventHandler Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces.IControl.Click
        {
            add
            {
                Click += value;
            }

            remove
            {
                Click -= value;
            }
        }

        /// <inheritdoc/>
        bool Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces.IControl.Enabled
        {
            get => Enabled;
            set => Enabled = value;
        }

        /// <inheritdoc/>
        int Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces.IControl.Height
        {
            get => Height;
            set => Height = value;
        }

        /// <inheritdoc/>
        int Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces.IControl.Left
        {
            get => Left;
            set => Left = value;
        }

        /// <inheritdoc/>
        string Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces.IControl.Name
        {
            get => Name;
            set => Name = value;
        }

        /// <inheritdoc/>
        int Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces.IControl.Top
        {
            get => Top;
            set => Top = value;
        }

        /// <inheritdoc/>
        int Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces.IControl.Width
        {
            get => Width;
            set => Width = value;
        }
        #endregion

    }



}
