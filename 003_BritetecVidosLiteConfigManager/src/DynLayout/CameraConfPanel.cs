/*
 * Shows one camera slot as a bordered card: a header with the device name, a drop-down of devices,
 * and MAC, Name and Password rows in a two-column table. The constructor calls InitializeComponent
 * to create and place the controls, then sizes them from the scaled row height and table width. It
 * wires each child's click and focus to handlers that recolor the border and raise
 * FocusOnPanelsElement with the camera number. Typing in the name or password box, or committing a
 * drop-down selection, raises DataChanged with the camera number, the cause and the selected
 * index. A controller binds through the public properties; setting DeviceName restyles the header
 * and decides whether the name and password boxes are editable.
 */
using Britetec.VidosLite.ConfigManager.Design;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.RemoteVideoDevice;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Label = System.Windows.Forms.Label;
using TextBox = System.Windows.Forms.TextBox;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Each instance positions itself vertically by its camera number, so several panels added to
    /// one parent stack without overlapping.
    /// </summary>
    class CameraConfPanel : Panel
    {
        /* GUI sizes */
        int m_cameraTableRowHeight = (int)(25 * Design.IxdalinStyle2018.Scale.WinScale);
        /// <summary>
        /// Sizes are scaled by WinScale and truncated by the int cast; at a scale of 1.5 the width
        /// becomes 375 and the height 187 (from 187.5).
        /// </summary>
        int m_cameraTableWidth = (int)(250 * Design.IxdalinStyle2018.Scale.WinScale);
        /// <summary>
        /// The height is five rows of 25, matching the five absolute row styles the constructor
        /// adds to m_layout.
        /// </summary>
        int m_cameraTableHeight = (int)(125 * Design.IxdalinStyle2018.Scale.WinScale);

        /* Main GUI components */
        TableLayoutPanel m_layout;       // Camera settings layout 
        Label m_tableHeader;             // Camera name as header
        Panel m_tableHeaderPanel;        // Panel that encapsulates header name
        ComboBox m_deviceNameAndAddress; // List of available devices

        /* Labels, text fields */
        Label m_deviceTypeLabel;        // Device type label
        Label m_deviceMacLabel;         // Device MAC address label
        Label m_deviceNameLabel;        // Device name label
        Label m_devicePasswordLabel;    // Device password

        /* Data fields */
        string[] m_deviceLabelsNames = { tr("MAC"), tr("Name"), tr("Password") };  // Labels to be displayed
        TextBox m_deviceTypeTextBox;    // Media device type
        TextBox m_deviceMacTextBox;     // Device MAC address
        TextBox m_deviceNameTextBox;    // Device name
        TextBox m_devicePasswordTextBox;    // Device password
        /// <summary>
        /// Used both to build the default header text "Camera N" and to recognize that default text
        /// in the DeviceName setter.
        /// </summary>
        string m_cameraTitle = tr("Camera");    // Name of camera

        /* Other data */
        Color m_borderColor;    // Color of border surrounding all controls
        /// <summary>
        /// Subtracted from the rectangle's width and height in OnPaint; the default of 1 keeps the
        /// right and bottom edges inside the client area.
        /// </summary>
        int m_borderSize;       // Size of border
        /// <summary>
        /// Zero-based; it is shown to the user as number + 1 and also sets the panel's vertical
        /// position.
        /// </summary>
        int m_cameraNumber;     // What number is assigned to this camera

        /* Event notifications */
        public event EventHandler FocusOnPanelsElement;
        /// <summary>
        /// Declared as a plain EventHandler, so subscribers must cast the arguments to
        /// DataChangedEventArg to read the camera number and flags.
        /// </summary>
        public event EventHandler DataChanged; 

        /* Self contain procesing methods that fires events */
        private void FireEvent()
        {
            // Copying the delegate to a local before the null check keeps the call from failing if
            // the last subscriber detaches between the check and the invocation.
            EventHandler handler = FocusOnPanelsElement;
            if (handler != null) // Check if not null
            {
                handler(this, new FocusedEventArg(m_cameraNumber));
            }
        }
        /// <summary>
        /// deviceChanged is true only when the call comes from a committed drop-down selection;
        /// text box edits pass false.
        /// </summary>
        private void FireEventDataChanged(bool deviceChanged, bool userChanged)
        {
            EventHandler handler = DataChanged;
            if (handler != null) // Check if not null
            {
                DataChangedEventArg arg = new DataChangedEventArg(m_cameraNumber);
                arg.UserChagned = userChanged;
                arg.DeviceChanged = deviceChanged;
                // SelectedIndex is -1 when the combo box has no selection.
                arg.ActuallySelectedDevice = m_deviceNameAndAddress.SelectedIndex;
                handler(this, arg);
            }
        }

        /* Translate wrapper */
        public static string tr(string text)
        {
            // The fixed context key groups every string of this panel under one translation
            // section.
            return Translator.Translate("CameraConfPanel", text);            
        }

        /* Properties to enable binding with controller */
        public AutodetectItem AutodetectItem
        {
            get 
            { 
                // The as-cast yields null both when nothing is selected and when the selected item
                // is not a DeviceForComboBox, so callers must handle a null result.
                DeviceForComboBox dvc = m_deviceNameAndAddress.SelectedItem as DeviceForComboBox; 
                if (dvc == null)
                {
                    return null;
                }
                return dvc.AutodetectItem; 
            }
        }
        /// <summary>
        /// The setter does not repaint; a new size shows at the next paint.
        /// </summary>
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
        /// <summary>
        /// As with BorderSize, a new color only appears after the panel is next painted, for
        /// example after Invalidate.
        /// </summary>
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
        /// The MAC box is created read-only, so this property is the way its text changes.
        /// </summary>
        public string MACAddress
        {
            get
            {
                return m_deviceMacTextBox.Text;
            }
            set
            {
                m_deviceMacTextBox.Text = value;
            }
        }
        public bool PassowrdFieldEnabled
        {
            get 
            {
                return m_devicePasswordTextBox.Enabled; 
            }
            set 
            {
                m_devicePasswordTextBox.Enabled = value; 
            }
        }
        public string Password
        {
            get
            {
                return m_devicePasswordTextBox.Text;
            }
            set
            {
                m_devicePasswordTextBox.Text = value;
            }
        }
        /// <summary>
        /// Items in the data source must expose properties named Value and URL, which are used as
        /// display and value members.
        /// </summary>
        public object DeviceListDataSource
        {
            get
            {
                return m_deviceNameAndAddress.DataSource;
            }
            set 
            {
                // Detach selection handler
                m_deviceNameAndAddress.SelectionChangeCommitted -= OnDeviceChanged;
                // Set data source
                m_deviceNameAndAddress.DataSource = value;
                // Removing and then re-adding the handler keeps exactly one subscription, however
                // often the setter runs, and keeps rebinding from raising DataChanged.
                m_deviceNameAndAddress.DisplayMember = "Value";
                m_deviceNameAndAddress.ValueMember = "URL";
                // The width is reapplied after binding so the combo box stays at the table width.
                m_deviceNameAndAddress.Width = m_cameraTableWidth;

                // Attach selection handler again after setup has been done
                m_deviceNameAndAddress.SelectionChangeCommitted += OnDeviceChanged;
            }
        }

        /// <summary>
        /// Setting SelectedIndex from code does not raise SelectionChangeCommitted, so this setter
        /// raises no DataChanged.
        /// </summary>
        public int DeviceListSelection
        {
            get { return m_deviceNameAndAddress.SelectedIndex; }
            set { m_deviceNameAndAddress.SelectedIndex = value; }
        }
        /// <summary>
        /// The getter reads the name text box, not the header, so for a slot still showing its
        /// default header it returns an empty string.
        /// </summary>
        public string DeviceName
        {
            get
            {
                return m_deviceNameTextBox.Text;
            }
            set
            {
                // Resetting to 12 pt on every set lets the shrink loop below start from full size
                // each time.
                m_tableHeader.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
                m_tableHeader.Text = value;

                // Make sure that table header will be small enough to fit
                m_tableHeader.Width = (int)(MeasureString.MeasureStringAndFont(m_tableHeader.Text, m_tableHeader.Font).ToSize().Width * 1.05);
                m_tableHeader.Height = MeasureString.MeasureStringAndFont(m_tableHeader.Text, m_tableHeader.Font).ToSize().Height;

                // The loop steps the font down one point at a time until the measured text fits
                // the header panel; text measuring 260 px against a 250 px panel drops to 11 pt
                // and is measured again.
                int sizeOfTableHeaderFont = 12;
                while (MeasureString.MeasureStringAndFont(m_tableHeader.Text, m_tableHeader.Font).ToSize().Width > m_tableHeaderPanel.Width)
                {
                    m_tableHeader.Font = new System.Drawing.Font("Tahoma", sizeOfTableHeaderFont -=1, System.Drawing.FontStyle.Regular);
                }

                // Place at middle
                m_tableHeader.Location = new Point(3, (m_tableHeaderPanel.Height - m_tableHeader.Height) / 2);

                // Lock size
                SizeF resultingText = m_tableHeader.CreateGraphics().MeasureString(m_tableHeader.Text, m_tableHeader.Font);
                // The minimum size comes from the final, possibly shrunk font, while the width and
                // height above were measured at 12 pt.
                m_tableHeader.MinimumSize = new Size((int)resultingText.Width, (int)resultingText.Height);

                // Styling table header
                m_tableHeader.ForeColor = IxdalinColors.IxdalinBlack;
                m_tableHeader.BackColor = ColorScheme.GroupBoxHeaderColor;
                // During construction this runs before the constructor sets the all-sides anchor,
                // so after construction the header keeps all-sides anchoring until DeviceName is
                // set again.
                m_tableHeader.Anchor = AnchorStyles.None;

                // For camera number 0 this is "Camera 1"; the Contains test below also matches the
                // constructor's value with its leading space, and any name containing this text,
                // such as "Camera 12" for the first camera.
                string defaultText = m_cameraTitle + " " + (m_cameraNumber + 1);

                // Check edge cases deal with lables correctly, if table header wasnt set yet but value fields are alraedy set.
                if (!value.Contains(defaultText))
                {
                    m_deviceNameTextBox.Text = value;
                    m_deviceNameTextBox.ReadOnly = false;
                    m_devicePasswordTextBox.ReadOnly = false;
                }
                else
                {
                    m_deviceNameTextBox.Text = "";
                    m_deviceNameTextBox.ReadOnly = true;
                    m_devicePasswordTextBox.ReadOnly = true;
                }
            }
        }


        /* Self contain events */
        private void OnFieldChanged(object sender, EventArgs arg)
        {
            // The cast holds because this handler is attached only to the name and password text
            // boxes.
            TextBox control = (TextBox)sender;
            // Only edits made while the box has focus raise DataChanged; text assigned through
            // Password or DeviceName while the box is unfocused stays silent.
            if (control.ContainsFocus)
            {
                FireEventDataChanged(false, true);
            }
        }
        private void OnDeviceChanged(object sender, EventArgs arg)
        {
            // A committed selection is always a user action, so both flags are true.
            FireEventDataChanged(true, true);
        }
        private void OnFieldDataChanges(object sender, EventArgs arg) 
        {
        }
        
        /// <summary>
        /// The highlight color stays until BorderColor is set again; neither handler restores the
        /// light gray.
        /// </summary>
        private void OnFocusOnAnyComponent(object sender, EventArgs e)
        {
            // Mark visualy
            m_borderColor = IxdalinColors.IxdalinBlue100;
            // Invalidate schedules a repaint so OnPaint draws the border in the new color.
            this.Invalidate();

            // Send event for activity
            FireEvent();
        }
        /// <summary>
        /// Non-left clicks return early without highlighting or raising FocusOnPanelsElement.
        /// </summary>
        private void OnClickOnAnyComponent(object sender, MouseEventArgs e)
        {
            // Do nothing if item is right clicked
            if (e.Button != MouseButtons.Left) { return; }
            
            Control control = (Control)sender;

            // Mark visualy
            m_borderColor = IxdalinColors.IxdalinBlue100;
            this.Invalidate();

            // Send event for activity
            FireEvent();
        }
        
        /// <summary>
        /// Attached to this panel's own Paint event in the constructor; it draws only the border
        /// over the gray background.
        /// </summary>
        private void OnPaint(object sender, PaintEventArgs arg)
        {
            // Wrap in using properly disposes of pen.
            using (Pen whiteSharpen = new Pen(m_borderColor))
            {
                // Draw box around table
                arg.Graphics.DrawRectangle(whiteSharpen, ClientRectangle.Left, ClientRectangle.Top, ClientRectangle.Width - m_borderSize, ClientRectangle.Height - m_borderSize);
            }
        }

        /* Overrides */
        public override string ToString()
        {
            // Uses the DeviceName getter, so a slot with its default header prints an empty name,
            // e.g. "Camera 1 =>  ." when the MAC is also empty.
            return $"Camera {m_cameraNumber + 1} => {DeviceName} {MACAddress}.";
        }

        /* Constructor */
        public CameraConfPanel(int cameraNumber)
        {
            // The camera number must be set before DeviceName is first assigned, because the
            // setter builds the default text from it.
            m_cameraNumber = cameraNumber;
            m_borderSize = 1;
            this.Paint += new PaintEventHandler(OnPaint);
            // Draw main component - panel
            this.BackColor = IxdalinColors.IxdalinGray5;

            // Initialize surrounding component
            InitializeComponent();
            BorderColor = IxdalinColors2.IxdalinLightGray;
            // The extra 2 pixels leave a one-pixel margin for the border on each side, since
            // m_layout sits at (1, 1).
            this.Width = m_cameraTableWidth + 2;
            this.Height = m_cameraTableHeight + 2;
            // At a scale of 1, camera number 2 is placed at y = 2 * (125 + 10) = 270, leaving a
            // 10-pixel gap between stacked panels.
            this.Location = new Point(10, m_cameraNumber * (m_cameraTableHeight + 10));
            this.MouseClick += OnClickOnAnyComponent;
            this.GotFocus += OnFocusOnAnyComponent;

            /*============================================================================*/
            // Component initialization
            //m_tableHeaderPanel
            m_tableHeaderPanel.Width = m_cameraTableWidth;
            // The header panel's width and height must be set before DeviceName is assigned below,
            // since the setter fits and centers the header text against them.
            m_tableHeaderPanel.Height = m_cameraTableRowHeight;
            m_tableHeaderPanel.MouseClick += OnClickOnAnyComponent;
            m_tableHeaderPanel.GotFocus += OnFocusOnAnyComponent;

            m_tableHeader.AutoSize = false;
            m_tableHeader.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
            // This default contains "Camera N", so the setter clears the name box and leaves both
            // editable boxes read-only.
            DeviceName = " " + m_cameraTitle + " " + (m_cameraNumber + 1);
            m_tableHeader.MouseClick += OnClickOnAnyComponent;
            m_tableHeader.GotFocus += OnFocusOnAnyComponent;
            m_tableHeader.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            // Devices
            m_deviceNameAndAddress.Width = m_cameraTableWidth;
            m_deviceNameAndAddress.MouseClick += OnClickOnAnyComponent;
            m_deviceNameAndAddress.GotFocus += OnFocusOnAnyComponent;
            m_deviceNameAndAddress.Anchor = AnchorStyles.None;
            // DropDownList forbids typed text, so the selection can only come from the bound data
            // source.
            m_deviceNameAndAddress.DropDownStyle = ComboBoxStyle.DropDownList;

            //Informational label - set correct size and location
            /*=======================================================*/

            //m_deviceMacLabel
            m_deviceMacLabel.Text = m_deviceLabelsNames[0];

            // The label width gets a 10% margin over the measured text width.
            m_deviceMacLabel.Width = (int)(MeasureString.MeasureStringAndFont(m_deviceMacLabel.Text, m_deviceMacLabel.Font).ToSize().Width * 1.1);
            m_deviceMacLabel.Height = MeasureString.MeasureStringAndFont(m_deviceMacLabel.Text, m_deviceMacLabel.Font).ToSize().Height;
            m_deviceMacLabel.Location = new Point(3, (m_cameraTableRowHeight - m_deviceMacLabel.Height) / 2);
            m_deviceMacLabel.MouseClick += OnClickOnAnyComponent;
            m_deviceMacLabel.GotFocus += OnFocusOnAnyComponent;

            //m_deviceNameLabel
            m_deviceNameLabel.Text = m_deviceLabelsNames[1];

            m_deviceNameLabel.Width = (int)(MeasureString.MeasureStringAndFont(m_deviceNameLabel.Text, m_deviceNameLabel.Font).ToSize().Width * 1.1);
            m_deviceNameLabel.Height = MeasureString.MeasureStringAndFont(m_deviceNameLabel.Text, m_deviceNameLabel.Font).ToSize().Height;
            m_deviceNameLabel.Location = new Point(3, (m_cameraTableRowHeight - m_deviceNameLabel.Height) / 2);
            m_deviceNameLabel.MouseClick += OnClickOnAnyComponent;
            m_deviceNameLabel.GotFocus += OnFocusOnAnyComponent;

            //m_devicePasswordLabel
            m_devicePasswordLabel.Text = m_deviceLabelsNames[2];

            m_devicePasswordLabel.Width = (int)(MeasureString.MeasureStringAndFont(m_devicePasswordLabel.Text, m_devicePasswordLabel.Font).ToSize().Width * 1.1);
            m_devicePasswordLabel.Height = MeasureString.MeasureStringAndFont(m_devicePasswordLabel.Text, m_devicePasswordLabel.Font).ToSize().Height;
            m_devicePasswordLabel.Location = new Point(3, (m_cameraTableRowHeight - m_devicePasswordLabel.Height) / 2);
            m_devicePasswordLabel.MouseClick += OnClickOnAnyComponent;
            m_devicePasswordLabel.GotFocus += OnFocusOnAnyComponent;

            // CameraTable

            m_layout.Name = "cameraTable" + m_cameraNumber;
            // The five rows hold the header, the device combo box, MAC, Name and Password,
            // matching RowCount and the cell positions set in InitializeComponent.
            m_layout.RowStyles.Add(new RowStyle(SizeType.Absolute, m_cameraTableRowHeight));
            m_layout.RowStyles.Add(new RowStyle(SizeType.Absolute, m_cameraTableRowHeight));
            m_layout.RowStyles.Add(new RowStyle(SizeType.Absolute, m_cameraTableRowHeight));
            m_layout.RowStyles.Add(new RowStyle(SizeType.Absolute, m_cameraTableRowHeight));
            m_layout.RowStyles.Add(new RowStyle(SizeType.Absolute, m_cameraTableRowHeight));
            // Replaces the 200 x 100 placeholder size with the scaled table size.
            m_layout.Size = new Size(m_cameraTableWidth, m_cameraTableHeight);


            //Editable fields
            /*=======================================================*/

            // Name and password text boxes
            m_deviceNameTextBox.ReadOnly = true;
            // The boxes become editable only when DeviceName is later set to a non-default name.
            m_devicePasswordTextBox.ReadOnly = true;

            // Both boxes report edits through OnFieldChanged, which passes them on only while the
            // box is focused.
            m_deviceNameTextBox.TextChanged += OnFieldChanged;
            m_devicePasswordTextBox.TextChanged += OnFieldChanged;

            m_devicePasswordTextBox.GotFocus += OnFocusOnAnyComponent;
            m_deviceNameTextBox.GotFocus += OnFocusOnAnyComponent;
            // The MAC box only highlights the panel; it has no TextChanged handler because it is
            // read-only.
            m_deviceMacTextBox.GotFocus += OnFocusOnAnyComponent;
            m_layout.MouseClick += OnClickOnAnyComponent;
            m_layout.GotFocus += OnFocusOnAnyComponent;
            // Closing the drop-down counts as activity, so the panel is highlighted even if the
            // combo box already had focus.
            m_deviceNameAndAddress.DropDownClosed += OnFocusOnAnyComponent;
        }

        /* Initialization of controls */
        private void InitializeComponent()
        {

            this.m_layout = new System.Windows.Forms.TableLayoutPanel();
            this.m_tableHeaderPanel = new System.Windows.Forms.Panel();
            this.m_tableHeader = new System.Windows.Forms.Label();
            this.m_deviceNameAndAddress = new System.Windows.Forms.ComboBox();
            this.m_deviceMacLabel = new System.Windows.Forms.Label();
            this.m_deviceMacTextBox = new System.Windows.Forms.TextBox();
            this.m_deviceNameLabel = new System.Windows.Forms.Label();
            this.m_deviceNameTextBox = new System.Windows.Forms.TextBox();
            this.m_devicePasswordLabel = new System.Windows.Forms.Label();
            this.m_devicePasswordTextBox = new System.Windows.Forms.TextBox();
            this.m_deviceTypeLabel = new System.Windows.Forms.Label();
            this.m_deviceTypeTextBox = new System.Windows.Forms.TextBox();
            this.m_layout.SuspendLayout();
            this.m_tableHeaderPanel.SuspendLayout();
            this.SuspendLayout();
            // m_layout
            this.m_layout.ColumnCount = 2;
            this.m_layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.m_layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 60F));
            this.m_layout.Controls.Add(this.m_tableHeaderPanel, 0, 0);
            this.m_layout.Controls.Add(this.m_deviceNameAndAddress, 0, 1);
            this.m_layout.Controls.Add(this.m_deviceMacLabel, 0, 2);
            this.m_layout.Controls.Add(this.m_deviceMacTextBox, 1, 2);
            this.m_layout.Controls.Add(this.m_deviceNameLabel, 0, 3);
            this.m_layout.Controls.Add(this.m_deviceNameTextBox, 1, 3);
            this.m_layout.Controls.Add(this.m_devicePasswordLabel, 0, 4);
            this.m_layout.Controls.Add(this.m_devicePasswordTextBox, 1, 4);
            this.m_layout.Location = new System.Drawing.Point(1, 1);
            this.m_layout.Name = "m_layout";
            this.m_layout.RowCount = 5;
            this.m_layout.Size = new System.Drawing.Size(200, 100);
            this.m_layout.TabIndex = 0;
            // m_tableHeaderPanel
            this.m_tableHeaderPanel.BackColor = LayoutManagement.ColorScheme.GroupBoxHeaderColor;
            this.m_layout.SetColumnSpan(this.m_tableHeaderPanel, 2);
            this.m_tableHeaderPanel.Controls.Add(this.m_tableHeader);
            this.m_tableHeaderPanel.Location = new System.Drawing.Point(3, 3);
            this.m_tableHeaderPanel.Name = "m_tableHeaderPanel";
            this.m_tableHeaderPanel.Size = new System.Drawing.Size(194, 100);
            this.m_tableHeaderPanel.TabIndex = 0;
            // m_tableHeader
            this.m_tableHeader.Location = new System.Drawing.Point(0, 0);
            this.m_tableHeader.Name = "m_tableHeader";
            this.m_tableHeader.Size = new System.Drawing.Size(100, 23);
            this.m_tableHeader.TabIndex = 0;
            // m_deviceNameAndAddress
            this.m_deviceNameAndAddress.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.m_layout.SetColumnSpan(this.m_deviceNameAndAddress, 2);
            this.m_deviceNameAndAddress.Location = new System.Drawing.Point(39, 109);
            this.m_deviceNameAndAddress.Name = "m_deviceNameAndAddress";
            this.m_deviceNameAndAddress.Size = new System.Drawing.Size(121, 21);
            this.m_deviceNameAndAddress.TabIndex = 1;
            this.m_deviceNameAndAddress.AutoSize = true;
            // m_deviceMacLabel
            this.m_deviceMacLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_deviceMacLabel.Location = new System.Drawing.Point(3, 134);
            this.m_deviceMacLabel.Name = "m_deviceMacLabel";
            this.m_deviceMacLabel.Size = new System.Drawing.Size(74, 23);
            this.m_deviceMacLabel.TabIndex = 2;
            this.m_deviceMacLabel.AutoSize = true;
            // m_deviceMacTextBox
            this.m_deviceMacTextBox.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_deviceMacTextBox.Location = new System.Drawing.Point(83, 136);
            this.m_deviceMacTextBox.Multiline = true;
            this.m_deviceMacTextBox.Name = "m_deviceMacTextBox";
            this.m_deviceMacTextBox.ReadOnly = true;
            this.m_deviceMacTextBox.Size = new System.Drawing.Size(114, 20);
            this.m_deviceMacTextBox.TabIndex = 3;
            // m_deviceNameLabel
            this.m_deviceNameLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_deviceNameLabel.Location = new System.Drawing.Point(3, 160);
            this.m_deviceNameLabel.Name = "m_deviceNameLabel";
            this.m_deviceNameLabel.Size = new System.Drawing.Size(74, 23);
            this.m_deviceNameLabel.TabIndex = 4;
            this.m_deviceNameLabel.AutoSize = true;
            // m_deviceNameTextBox
            this.m_deviceNameTextBox.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_deviceNameTextBox.Location = new System.Drawing.Point(83, 162);
            this.m_deviceNameTextBox.Multiline = true;
            this.m_deviceNameTextBox.Name = "m_deviceNameTextBox";
            this.m_deviceNameTextBox.Size = new System.Drawing.Size(114, 20);
            this.m_deviceNameTextBox.TabIndex = 5;
            // m_devicePasswordLabel
            this.m_devicePasswordLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_devicePasswordLabel.Location = new System.Drawing.Point(3, 186);
            this.m_devicePasswordLabel.Name = "m_devicePasswordLabel";
            this.m_devicePasswordLabel.Size = new System.Drawing.Size(74, 23);
            this.m_devicePasswordLabel.TabIndex = 6;
            this.m_devicePasswordLabel.AutoSize = true;
            // m_devicePasswordTextBox
            this.m_devicePasswordTextBox.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_devicePasswordTextBox.Location = new System.Drawing.Point(83, 188);
            this.m_devicePasswordTextBox.Multiline = true;
            this.m_devicePasswordTextBox.Name = "m_devicePasswordTextBox";
            this.m_devicePasswordTextBox.PasswordChar = '*';
            this.m_devicePasswordTextBox.Size = new System.Drawing.Size(114, 20);
            this.m_devicePasswordTextBox.TabIndex = 7;
            // m_deviceTypeLabel
            this.m_deviceTypeLabel.Location = new System.Drawing.Point(0, 0);
            this.m_deviceTypeLabel.Name = "m_deviceTypeLabel";
            this.m_deviceTypeLabel.Size = new System.Drawing.Size(100, 23);
            this.m_deviceTypeLabel.TabIndex = 0;
            this.m_deviceTypeLabel.AutoSize = true;
            // m_deviceTypeTextBox
            this.m_deviceTypeTextBox.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_deviceTypeTextBox.Location = new System.Drawing.Point(0, 0);
            this.m_deviceTypeTextBox.Multiline = true;
            this.m_deviceTypeTextBox.Name = "m_deviceTypeTextBox";
            this.m_deviceTypeTextBox.ReadOnly = true;
            this.m_deviceTypeTextBox.Size = new System.Drawing.Size(100, 20);
            this.m_deviceTypeTextBox.TabIndex = 0;
            // CameraConfPanel
            this.Controls.Add(this.m_layout);
            this.m_layout.ResumeLayout(false);
            this.m_layout.PerformLayout();
            this.m_tableHeaderPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }

    /* Event arguments */
    public class FocusedEventArg : EventArgs
    {
        /// <summary>
        /// Carries only the camera number, so subscribers learn which panel became active.
        /// </summary>
        private int m_cameraNumber;
        public int CameraNumber
        {
            get { return m_cameraNumber; }
            private set { m_cameraNumber = value; }
        }

        /// <summary>
        /// The private setter makes the number fixed after construction.
        /// </summary>
        public FocusedEventArg(int cameraNumber)
        {
            this.CameraNumber = cameraNumber;
        }
    }

    /// <summary>
    /// Properties other than the camera number are set by FireEventDataChanged after construction.
    /// </summary>
    public class DataChangedEventArg : EventArgs
    {
        private int m_cameraNumber;
        private bool m_deviceChanged;
        /// <summary>
        /// Copied from the combo box SelectedIndex, so it is -1 when no device is selected.
        /// </summary>
        private int m_actualSelecton;
        private bool m_chagneByUser;

        public bool UserChagned { 
            get { return m_chagneByUser; }
            set { m_chagneByUser = value; m_chagneByUser = value; }
        }
        public int CameraNumber {
            get { return m_cameraNumber; }
            set { m_cameraNumber = value; }
        }
        public bool DeviceChanged {
            get { return m_deviceChanged; }
            set { m_deviceChanged = value; }
        }
        public int ActuallySelectedDevice
        {
            get { return m_actualSelecton; }
            set { m_actualSelecton = value; }
        }

        public DataChangedEventArg(int cameraNumber)
        {
            this.CameraNumber = cameraNumber;
        }
    }
}
