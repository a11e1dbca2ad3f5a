/*
 * Builds a bordered panel for one camera with two text boxes holding the HTTP and HTTPS ports to
 * forward. Panels are placed at x 400 and stacked down by camera number. Clicking or focusing a
 * child turns the border blue and raises FocusOnPanelsElement carrying the camera number. Each
 * text change that parses as an integer raises DataChanged, marked as a user change when the box
 * has focus. Key presses are limited to digits and backspace, and other non-empty text is replaced
 * with a default port for the camera.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.RemoteVideoDevice;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Label = System.Windows.Forms.Label;
using TextBox = System.Windows.Forms.TextBox;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class PortForwardingConfPanel : Panel
    {
        private TableLayoutPanel m_layout;
        private Label m_forwardingHTTPport;
        private Label m_forwardingHTTPSport;
        private TextBox m_forwardingHTTPTextBox;
        private TextBox m_forwardingHTTPSTextBox;

        private Color m_borderColor;
        private int m_borderSize = 1;

        /// <summary>
        /// Sizes are scaled by WinScale; at 1.5 the row height is 37, the width 270 and the height
        /// 82 pixels.
        /// </summary>
        private int m_forwardingTableRowHeight = (int)(25.0f * Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Scale.WinScale);
        private int m_forwardingTableWidth = (int)(180.0f * Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Scale.WinScale);
        private int m_forwardingTableHeight = (int)(55.0f * Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Scale.WinScale);
        /// <summary>
        /// Translated when the instance is created; the constructor puts these names on the two
        /// labels.
        /// </summary>
        private string[] m_forwardingLabelsNames = new string[2] { tr("HTTP port"), tr("HTTPS port") };

        /// <summary>
        /// Last values given through the properties; they are read back only while the matching box
        /// is empty, and start at 0.
        /// </summary>
        int m_HTTPPort;
        int m_HTTPSPort;

        int m_cameraNumber;

        public int HTTPPort
        {
            get
            {
                // Non-empty box text takes precedence over the stored value and is parsed on every
                // read.
                if (m_forwardingHTTPTextBox.Text.Length > 0)
                    return Convert.ToInt32(m_forwardingHTTPTextBox.Text);
                return m_HTTPPort;
            }
            set
            {
                // Setting Text raises TextChanged, so DataChanged fires, marked as a user change
                // only if the box has focus.
                m_forwardingHTTPTextBox.Text = value.ToString();
                m_HTTPPort = value;
            }
        }
        public int HTTPSPort
        {
            get
            {
                if (m_forwardingHTTPSTextBox.Text.Length > 0)
                    return Convert.ToInt32(m_forwardingHTTPSTextBox.Text);
                return m_HTTPSPort;
            }
            set
            {
                m_forwardingHTTPSTextBox.Text = value.ToString();
                m_HTTPSPort = value;
            }
        }
        public int BorderSize
        {
            get
            {
                return m_borderSize;
            }
            set
            {
                m_borderSize = value;
            }
        }
        public Color BorderColor
        {
            get
            {
                return m_borderColor;
            }
            set
            {
                m_borderColor = value;
            }
        }

        /// <summary>
        /// Raised with a FocusedEventArg holding the camera number whenever any part of the panel
        /// is clicked or focused.
        /// </summary>
        public event EventHandler FocusOnPanelsElement;
        public event EventHandler DataChanged;

        public static string tr(string text)
        {
            return Translator.Translate("PortForwardingConfPanel", text);
        }

        private void FireEvent()
        {
            if (FocusOnPanelsElement != null)
            {
                FocusOnPanelsElement(this, new FocusedEventArg(m_cameraNumber));
            }
        }

        private void FireEventDataChanged(bool userChanged)
        {
            if (DataChanged != null)
            {
                DataChangedEventArg tmp = new DataChangedEventArg(m_cameraNumber);
                // DeviceChanged is always false from this panel; only port edits are reported.
                tmp.UserChagned = userChanged;
                tmp.DeviceChanged = false;
                DataChanged(this, tmp);
            }
        }

        private void OnFieldChanged(object sender, EventArgs arg)
        {
            TextBox tmpTB = sender as TextBox;
            int tmpPort;
            // ContainsFocus tells typing apart from text set in code, which fires with userChanged
            // false.
            if (tmpTB != null && Int32.TryParse(tmpTB.Text, out tmpPort))
            {
                FireEventDataChanged(((TextBox)sender).ContainsFocus);
            }
            else
            {
                // Non-numeric text is replaced with a default for this camera, e.g. camera 2 gets
                // 83 and 446. The new text raises TextChanged again and, being numeric, then fires
                // DataChanged. Empty text is left alone and raises nothing.
                if (tmpTB.Text.Length > 0)
                {
                    if (tmpTB == m_forwardingHTTPTextBox)
                        tmpTB.Text = (81 + m_cameraNumber).ToString();
                    if (tmpTB == m_forwardingHTTPSTextBox)
                        tmpTB.Text = (444 + m_cameraNumber).ToString();
                }
            }
        }
        private void OnKeyPress(object sender, KeyPressEventArgs arg)
        {
            // Key code 8 is backspace; setting Handled drops every other non-digit key before it
            // reaches the box.
            if (!(Char.IsDigit(arg.KeyChar) || arg.KeyChar == 8/*backspace button*/))
            {
                arg.Handled = true;
            }
        }

        private void OnFocusOnAnyComponent(object sender, EventArgs e)
        {
            // Invalidate makes OnPaint redraw the border in the new colour.
            m_borderColor = IxdalinColors.IxdalinBlue100;
            this.Invalidate();
            FireEvent();
        }

        private void OnClickOnAnyComponent(object sender, MouseEventArgs e)
        {
            // Only left clicks mark the panel as active; other buttons are ignored.
            if (e.Button != MouseButtons.Left) return;

            Control tmpSender = (Control)sender;
            m_borderColor = IxdalinColors.IxdalinBlue100;
            this.Invalidate();
            FireEvent();
        }

        /// <summary>
        /// Draws around the client rectangle, also on a partial repaint. Subtracting BorderSize
        /// keeps the right and bottom edges inside the area.
        /// </summary>
        private void OnPaint(object sender, PaintEventArgs arg)
        {
            using (Pen pen = new Pen(m_borderColor))
            {
                arg.Graphics.DrawRectangle(pen, ClientRectangle.Left, ClientRectangle.Top, ClientRectangle.Width - m_borderSize, ClientRectangle.Height - m_borderSize);
            }
        }

        public override string ToString()
        {
            // Numbers cameras from 1, e.g. "Forwarding 1 => HTTP port: 81, HTTPS port: 444." with
            // the English labels.
            return String.Format("Forwarding {0} => {1}: {2}, {3}: {4}.",
                m_cameraNumber + 1,
                m_forwardingHTTPport.Text,
                m_forwardingHTTPTextBox.Text,
                m_forwardingHTTPSport.Text,
                m_forwardingHTTPSTextBox.Text);
        }

        public PortForwardingConfPanel(int cameraNumber)
        {
            m_cameraNumber = cameraNumber;
            this.Paint += OnPaint;
            m_borderColor = IxdalinColors2.IxdalinLightGray;
            // The two extra pixels fit the one-pixel border around the layout, which sits at (1,
            // 1).
            this.Width = m_forwardingTableWidth + 2;
            this.Height = m_forwardingTableHeight + 2;
            // Stacks panels downward with a 10 px gap; at scale 1.0 camera 2 starts at y 130.
            this.Location = new System.Drawing.Point(400, m_cameraNumber * (m_forwardingTableHeight + 10));
            this.BackColor = IxdalinColors.IxdalinGray5;

            // Creates the child controls that the lines below size, label and hook up.
            InitializeComponent();

            m_layout.Width = m_forwardingTableWidth;
            m_layout.Height = m_forwardingTableHeight;

            m_forwardingHTTPport.Text = m_forwardingLabelsNames[0];
            // The measured text width gets a 10% margin, and the label is placed in the middle of
            // a table row's height.
            m_forwardingHTTPport.Width = (int)(MeasureString.MeasureStringAndFont(m_forwardingHTTPport.Text, m_forwardingHTTPport.Font).ToSize().Width * 1.1);
            m_forwardingHTTPport.Height = MeasureString.MeasureStringAndFont(m_forwardingHTTPport.Text, m_forwardingHTTPport.Font).ToSize().Height;
            m_forwardingHTTPport.Location = new System.Drawing.Point(3, (m_forwardingTableRowHeight - m_forwardingHTTPport.Height) / 2);
            m_forwardingHTTPport.MouseClick += this.OnClickOnAnyComponent;
            m_forwardingHTTPport.GotFocus += this.OnFocusOnAnyComponent;
            m_forwardingHTTPport.MouseClick += this.OnClickOnAnyComponent;
            m_forwardingHTTPport.GotFocus += this.OnFocusOnAnyComponent;

            m_forwardingHTTPSport.Text = m_forwardingLabelsNames[1];
            m_forwardingHTTPSport.Width = (int)(MeasureString.MeasureStringAndFont(m_forwardingHTTPSport.Text, m_forwardingHTTPSport.Font).ToSize().Width * 1.1);
            m_forwardingHTTPSport.Height = MeasureString.MeasureStringAndFont(m_forwardingHTTPSport.Text, m_forwardingHTTPSport.Font).ToSize().Height;
            m_forwardingHTTPSport.Location = new System.Drawing.Point(3, (m_forwardingTableRowHeight - m_forwardingHTTPSport.Height) / 2);
            m_forwardingHTTPSport.MouseClick += this.OnClickOnAnyComponent;
            m_forwardingHTTPSport.GotFocus += this.OnFocusOnAnyComponent;
            m_forwardingHTTPSport.MouseClick += this.OnClickOnAnyComponent;
            m_forwardingHTTPSport.GotFocus += this.OnFocusOnAnyComponent;

            // The stored ports are still 0 here, so both boxes show "0" until the properties are
            // set; TextChanged is not hooked yet, so no DataChanged fires.
            m_forwardingHTTPTextBox.Text = m_HTTPPort.ToString();
            m_forwardingHTTPTextBox.MouseClick += this.OnClickOnAnyComponent;
            m_forwardingHTTPTextBox.GotFocus += this.OnFocusOnAnyComponent;
            m_forwardingHTTPTextBox.TextChanged += this.OnFieldChanged;
            m_forwardingHTTPTextBox.KeyPress += this.OnKeyPress;

            m_forwardingHTTPSTextBox.Text = m_HTTPSPort.ToString();
            m_forwardingHTTPSTextBox.MouseClick += this.OnClickOnAnyComponent;
            m_forwardingHTTPSTextBox.GotFocus += this.OnFocusOnAnyComponent;
            m_forwardingHTTPSTextBox.TextChanged += this.OnFieldChanged;
            m_forwardingHTTPSTextBox.KeyPress += this.OnKeyPress;

            m_layout.MouseClick += this.OnClickOnAnyComponent;
            m_layout.GotFocus += this.OnFocusOnAnyComponent;
        }

        /// <summary>
        /// Places the labels in the left column and the boxes in the right, one row per protocol;
        /// both boxes accept at most five characters.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_layout = new System.Windows.Forms.TableLayoutPanel();
            this.m_forwardingHTTPport = new System.Windows.Forms.Label();
            this.m_forwardingHTTPSport = new System.Windows.Forms.Label();
            this.m_forwardingHTTPTextBox = new System.Windows.Forms.TextBox();
            this.m_forwardingHTTPSTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();

            this.m_forwardingHTTPport.AutoSize = false;

            this.m_forwardingHTTPport.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_forwardingHTTPport.AutoSize = true;

            this.m_forwardingHTTPSport.AutoSize = false;

            this.m_forwardingHTTPSport.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_forwardingHTTPSport.AutoSize = true;

            this.m_forwardingHTTPTextBox.Text = "";
            this.m_forwardingHTTPTextBox.Enabled = true;
            this.m_forwardingHTTPTextBox.ReadOnly = false;
            this.m_forwardingHTTPTextBox.Multiline = false;
            this.m_forwardingHTTPTextBox.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_forwardingHTTPTextBox.MaxLength = 5; /*HTTP port is at 80 and HTTPS is at 443, wee need 5 symbols*/
            this.m_forwardingHTTPSTextBox.Text = "";
            this.m_forwardingHTTPSTextBox.Enabled = true;
            this.m_forwardingHTTPSTextBox.ReadOnly = false;
            this.m_forwardingHTTPSTextBox.Multiline = false;
            this.m_forwardingHTTPSTextBox.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_forwardingHTTPSTextBox.MaxLength = 5; /*HTTP port is at 80 and HTTPS is at 443, wee need 5 symbols*/
            this.m_layout.ColumnCount = 2;
            this.m_layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.m_layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.m_layout.RowCount = 2;
            this.m_layout.Controls.Add(this.m_forwardingHTTPport, 0, 0);
            this.m_layout.Controls.Add(this.m_forwardingHTTPTextBox, 1, 0);
            this.m_layout.Controls.Add(this.m_forwardingHTTPSport, 0, 1);
            this.m_layout.Controls.Add(this.m_forwardingHTTPSTextBox, 1, 1);
            this.m_layout.Location = new System.Drawing.Point(1, 1);

            this.Controls.Add(this.m_layout);
            this.ResumeLayout(false);

        }
    }//PortForwardingConfPanel
}//namespace
