/*
 * Provides the borderless, owner-painted frame that the other dialogs derive from: a header band
 * with an optional alert colour strip, icon, title and a drawn close cross, a divider line, and a
 * right-aligned row of result buttons. The derived dialogs run their constructors after this one,
 * then set Title, DialogIcon or AlertColorMarker, call AddButtons and use m_dividerY and m_buttons
 * to lay out their own content. The Resize handler recomputes the header hit areas that the mouse
 * handlers use to drag the window by its title, to show a tooltip and to close via the cross. A
 * button click or the cross sets DialogResult and closes the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Media;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Button = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
	/// <summary>
	/// Base class for the Ixdalin like dialogs.
	/// </summary>
	public class IxdalinDialog : IxdalinForm
	{
		#region Fields
		/// <summary>
		/// Sizes in rem units, computed once when the type is initialized; the suffix gives the
		/// multiplier, so REM_1_5 is 1.5 rem and REM_00625 is 0.0625 rem.
		/// </summary>
		protected static int REM_00625 = WinUtil.REM(0.0625);
		protected static int REM_0375 = WinUtil.REM(0.375);
		protected static int REM_05 = WinUtil.REM(0.5);
		protected static int REM_075 = WinUtil.REM(0.75);
		protected static int REM_1 = WinUtil.REM(1);
		protected static int REM_1_5 = WinUtil.REM(1.5);
		protected static int REM_2 = WinUtil.REM(2);
		protected static int REM_2_5 = WinUtil.REM(2.5);
		protected static int REM_3 = WinUtil.REM(3);
		protected static int REM_4 = WinUtil.REM(4);
		protected static int REM_4_5 = WinUtil.REM(4.5);
		protected static int REM_30 = WinUtil.REM(30);
		protected static int REM_40 = WinUtil.REM(40);
		/// <summary>
		/// Thickness of the coloured strip painted at the very top when AlertColorMarker is set;
		/// the header and its hit areas shift down by this amount.
		/// </summary>
		protected int AlertColorMarkerHeight = REM_0375;
        protected FontInfo m_fontInfoTitle = IxdalinStyle.GetFontContent(IxdalinStyle.Size.StandardBold);
        protected SolidBrush m_sbDivider = new SolidBrush(ColorScheme.DialogDividerColor);
        protected SolidBrush m_sbBlack = new SolidBrush(IxdalinColors2.IxdalinBlack);
        protected SolidBrush m_sbFont = new SolidBrush(ColorScheme.DialogFontColor);
        /// <summary>
        /// Y of the divider under the header band; derived dialogs place their content below it.
        /// </summary>
        protected int m_dividerY;
        protected int m_buttonHigh = REM_2;
        protected int m_buttonMarginBottom = REM_1_5;
        /// <summary>
        /// Buttons created by AddButtons, one per DialogResult; the close cross and GetButton
        /// consult this map.
        /// </summary>
        protected Dictionary<DialogResult, Button> m_buttons = new Dictionary<DialogResult, Button>();
        /// <summary>
        /// Hit areas for dragging and for the close cross, both zero-sized until the first Resize
        /// event after the handler is attached.
        /// </summary>
        private Rectangle m_titleRec;
        private Rectangle m_titleCloseButtonRec;
        private ToolTip m_tooltip;
        private int m_tooltipIntervall = 3000;
        private bool m_tooltipActive;
        /// <summary>
        /// True between a left press inside the title area and the next mouse-up; while set, mouse
        /// moves drag the window.
        /// </summary>
        private bool m_moveDialog;
        private Point m_lastMouseLocation;
        #endregion

        #region Properties
        public string Title { get; set; } = "";
        /// <summary>
        /// Title and DialogIcon are read at paint time; AlertColorMarker is also read by the Resize
        /// handler.
        /// </summary>
        public Image DialogIcon { get; set; }
        protected SolidBrush AlertColorMarker { get; set; }
        #endregion

        private string tr(string text)
        {
            return (Translator.Translate("IxdalinDialog", text));
        }

        #region Interface
        /// <summary>
        /// Constructor
        /// </summary>
        public IxdalinDialog()
        {
			this.SuspendLayout();
			this.ClientSize = new System.Drawing.Size(REM_40, WinUtil.REM(20));
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BSDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = true;
			this.Text = "";

			// The whole form, including border, header and close cross, is drawn in OnPaint;
			// double buffering avoids flicker, and ResizeRedraw repaints the full client area
			// after a size change.
			this.SetStyle(System.Windows.Forms.ControlStyles.UserPaint, true);
			this.SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle(System.Windows.Forms.ControlStyles.DoubleBuffer, true);
			this.SetStyle(System.Windows.Forms.ControlStyles.ResizeRedraw, true);

			this.MouseMove += IxdalinDialog_MouseMove;
			this.MouseClick += IxdalinDialog_MouseClick;
			this.MouseDown += IxdalinDialog_MouseDown;
			this.MouseUp += IxdalinDialog_MouseUp;
			this.Resize += IxdalinDialog_Resize;

			m_tooltip = new();
            m_dividerY = REM_3;
            // The divider sits below the 3 rem header, lowered further by the strip when a marker
            // is set.
            if (AlertColorMarker != null)
                m_dividerY += AlertColorMarkerHeight;

			this.ResumeLayout(false);
		}

		/// <summary>
		/// Centers the given dialog above the main window. If the main window is not known 
		/// the dialog is centered according to the screen.
		/// </summary>
		/// <param name="dlg"></param>
		public static void SetStartPosition(Form dlg)
        {
            // Example: a main window at Left 100 and Width 800 with a dialog 400 wide gives
            // dlg.Left = 100 + 400 - 200 = 300, centring it horizontally; Top is derived the same
            // way.
            if (GlobalState.Instance != null && GlobalState.Instance.MainWindow != null)
            {
                dlg.StartPosition = FormStartPosition.Manual;
                dlg.Left = GlobalState.Instance.MainWindow.Left + GlobalState.Instance.MainWindow.Width / 2 - dlg.Width / 2;
                dlg.Top = GlobalState.Instance.MainWindow.Top + GlobalState.Instance.MainWindow.Height / 2 - dlg.Height / 2;
            }
            else
            {
                dlg.StartPosition = FormStartPosition.CenterScreen;
            }
        }

        /// <summary>
        /// Returns an image from the Ixdalin font icons or from our own images.
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        private Image GetImage(string image)
        {
            Image img;
            DynImageButton.Icon ixdalinIconInfo;
            // Names known as font icons are rendered at 2 rem, in their first configured colour
            // when one exists; any other name is loaded as a regular image.
            if (DynImageButton.TryGetIxdalinIcon(image, out ixdalinIconInfo))
            {
                if (ixdalinIconInfo.Colors != null && ixdalinIconInfo.Colors.Length > 0)
                    img = IconManager.GetImageFromIxdalinFont(ixdalinIconInfo.IconText, ixdalinIconInfo.Colors[0], REM_2);
                else
                    img = IconManager.GetImageFromIxdalinFont(ixdalinIconInfo.IconText, REM_2);
            }
            else
                img = IconManager.GetImage(image);

            return img;
        }

        /// <summary>
        /// Returns a dialog button.
        /// </summary>
        /// <param name="button"></param>
        /// <returns></returns>
        public Button GetButton(DialogResult button)
        {
            Button btn;
            if (m_buttons.TryGetValue(button, out btn))
                return btn;
            // Returns null when AddButtons has not created a button for that result.
            return null;
        }

        public void SetIcon(string icon)
        {
            this.DialogIcon = GetImage(icon);
        }

        /// <summary>
        /// Each call numbers its buttons' tab indexes from 0 again, and a DialogResult already in
        /// m_buttons makes Dictionary.Add throw.
        /// </summary>
        public void AddButtons(Dictionary<string, DialogResult> buttons, int buttonWidth = -1)
        {
            this.SuspendLayout();

            int tabIndex = 0;
            if (buttonWidth < 0)
                buttonWidth = WinUtil.REM(6);
            int buttonSpace = REM_1;
            // Buttons are laid out right to left. Example with Width 28 rem and the default 6 rem
            // width: the first sits at x = 28 - 1.5 - 6 = 20.5 rem, the second at 20.5 - 1 - 6 =
            // 13.5 rem.
            int buttonX = this.Width - REM_1_5;
            foreach (KeyValuePair<string, DialogResult> btn in buttons)
            {
                Button button = new Button();
                button.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
                button.FlatStyle = FlatStyle.System;
                buttonX -= buttonWidth;
                // Y uses the current Height; the bottom-right anchor keeps the buttons at the same
                // distance from the bottom edge when a derived dialog changes Height afterwards.
                button.Location = new System.Drawing.Point(buttonX, this.Height - m_buttonMarginBottom - m_buttonHigh);
                buttonX -= buttonSpace;	// spacing between buttons
                button.Name = btn.Value.ToString();
                button.Size = new System.Drawing.Size(buttonWidth, m_buttonHigh);
                button.TabIndex = tabIndex;
                button.Text = btn.Key;
                button.DialogResult = btn.Value;
                button.Click += OnButtonClick;
                this.Controls.Add(button);
                m_buttons.Add(btn.Value, button);
                switch (btn.Value)
                {
                    case DialogResult.OK:
                        // OK and Cancel become the form's AcceptButton and CancelButton, so Enter
                        // and Escape trigger them.
                        this.AcceptButton = button;
                        break;
                    case DialogResult.Cancel:
                        this.CancelButton = button;
                        break;
                }
                tabIndex++;
            }

            this.ResumeLayout(false);
        }

        /// <summary>
        /// Handles mouse move event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IxdalinDialog_MouseMove(object sender, MouseEventArgs e)
        {
            // show tooltip for close button
            if (m_titleCloseButtonRec.Contains(e.Location))
            {
                // m_tooltipActive keeps the tooltip from being re-shown on every move inside the
                // cross; it appears just below the header and divider for 3 seconds.
                if (!m_tooltipActive)
                {
                    m_tooltipActive = true;
                    m_tooltip.Show(tr("Close"), this, m_titleCloseButtonRec.X, m_titleCloseButtonRec.Y + REM_3 + REM_00625, m_tooltipIntervall);
                }
            }
            else
            {
                if (m_tooltipActive)
                {
                    m_tooltip.Hide(this);
                    m_tooltipActive = false;
                }
            }

            // move dialog
            if (m_moveDialog)
            {
                // The window moves by the cursor's offset from the grab point. Example: grabbed at
                // client (100, 20), a cursor at (110, 18) moves the form by +10, -2, after which
                // the cursor is back at (100, 20) in client coordinates, so m_lastMouseLocation
                // needs no update.
                int newLocationX = this.Location.X;
                int newLocationY = this.Location.Y;
                if (e.X < m_lastMouseLocation.X)
                    newLocationX -= m_lastMouseLocation.X - e.X;
                else if (e.X > m_lastMouseLocation.X)
                    newLocationX += e.X - m_lastMouseLocation.X;
                if (e.Y < m_lastMouseLocation.Y)
                    newLocationY -= m_lastMouseLocation.Y - e.Y;
                else if (e.Y > m_lastMouseLocation.Y)
                    newLocationY += e.Y - m_lastMouseLocation.Y;
                this.Location = new Point(newLocationX, newLocationY);
            }
        }

        /// <summary>
        /// Handles mouse click event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IxdalinDialog_MouseClick(object sender, MouseEventArgs e)
        {
            // close button clicked
            if (m_titleCloseButtonRec.Contains(e.Location))
            {
                // The cross reports Cancel, else Abort, else No, taking the first of these that
                // has a button; with none of them, DialogResult is not set here.
                if (m_buttons.ContainsKey(DialogResult.Cancel))
                    this.DialogResult = DialogResult.Cancel;
                else if(m_buttons.ContainsKey(DialogResult.Abort))
                    this.DialogResult = DialogResult.Abort;
                else if (m_buttons.ContainsKey(DialogResult.No))
                    this.DialogResult = DialogResult.No;
                this.Close();
            }
        }

        /// <summary>
        /// Handles mouse down event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IxdalinDialog_MouseDown(object sender, MouseEventArgs e)
        {
            // m_titleRec ends 3 rem short of the right edge, so a press on the close cross never
            // starts a drag.
            if (e.Button == MouseButtons.Left && m_titleRec.Contains(e.Location))
            {
                m_moveDialog = true;
                m_lastMouseLocation.X = e.X;
                m_lastMouseLocation.Y = e.Y;
            }
        }

        /// <summary>
        /// Handles mouse up event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IxdalinDialog_MouseUp(object sender, MouseEventArgs e)
        {
            m_moveDialog = false;
        }

        /// <summary>
        /// Handles resize event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IxdalinDialog_Resize(object sender, EventArgs e)
        {
            // Both areas are 3 rem tall and start below the marker strip; the title area covers
            // everything left of the 3 rem square at the right edge.
            m_titleRec = new(0, AlertColorMarker != null ? AlertColorMarkerHeight : 0, this.Width - REM_3, REM_3);
            m_titleCloseButtonRec = new(this.Width - REM_3, AlertColorMarker != null ? AlertColorMarkerHeight : 0, REM_3, REM_3);
        }

        /// <summary>
        /// Handles button click event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnButtonClick(object sender, EventArgs e)
        {
            // Each button from AddButtons carries its own DialogResult, which becomes the form's
            // result.
            DialogResult = ((Button)sender).DialogResult;
            Close();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            SolidBrush sbBorder = new SolidBrush(ColorScheme.DialogBorderColor);
            // Width - 1 and Height - 1 keep the 1-pixel border inside the client area.
            e.Graphics.DrawRectangle(new Pen(sbBorder), new Rectangle(0, 0, Width - 1, Height - 1));
            int headerTop = 0;
            if (AlertColorMarker != null)
            {
                // A pen as thick as the strip, drawn along its centre line m, fills the band from
                // y = 0 to AlertColorMarkerHeight.
                Pen penMarker = new Pen(AlertColorMarker, AlertColorMarkerHeight);
                int m = AlertColorMarkerHeight / 2;
                e.Graphics.DrawLine(penMarker, 0, m, Width, m);
                headerTop = AlertColorMarkerHeight;
            }
            int x = REM_2;
            if (DialogIcon != null)
            {
                // The icon is centred vertically in the 3 rem header, and the title then starts at
                // 4.75 rem instead of 2 rem to clear it.
                e.Graphics.DrawImage(DialogIcon, new Point(REM_2, headerTop + (REM_3 - DialogIcon.Height) / 2));
                x = REM_4 + REM_075;
            }
            if (!string.IsNullOrEmpty(Title))
            {
                SizeF size1 = e.Graphics.MeasureString(Title, m_fontInfoTitle.Font);
                e.Graphics.DrawString(Title, m_fontInfoTitle.Font, m_sbFont, new PointF(x, headerTop + (REM_3 - size1.Height) / 2));
            }
            Pen penClose = new Pen(m_sbBlack, REM_00625);
            // The two diagonals form an X in a 1 rem square from Width - 2 rem to Width - 1 rem,
            // centred in the 3 rem close area.
            e.Graphics.DrawLine(penClose, Width - REM_2, headerTop + REM_1, Width - REM_1, headerTop + REM_2);
            e.Graphics.DrawLine(penClose, Width - REM_2, headerTop + REM_2, Width - REM_1, headerTop + REM_1);

            Pen penDivider = new Pen(m_sbDivider, REM_00625);
            e.Graphics.DrawLine(penDivider, 0, m_dividerY, Width, m_dividerY);
        }
        #endregion
    }
}
