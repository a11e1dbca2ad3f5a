/*
 * Displays and drives recording for up to four remote video devices of a transcoder, with one grid
 * column per device slot. LoadValues maps each remote entry of the first target device to a slot
 * and issues two reads per slot. CheckLoadStatus counts the replies before it notifies the parent,
 * and a 500 ms timer then repeats the reads. OnValueResponse queues every reply through
 * DeviceManager.SynchronizingObject and routes it to RWError, ValueWritten or SetValue.
 * Initializing recording is a chain in which each confirmed write or read starts the next step.
 * The steps share m_currenttlyConfiguredDevice, so one device is configured at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.RemoteVideoDevice;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.VdnAppearance;


namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// The per-slot arrays of length 4 (remote entries, devices, span managers, load counters,
    /// status icons) all use the same slot number. That number is also the index into
    /// m_controllsList and the Tag of each column's buttons.
    /// </summary>
    public class RemoteVideoDeviceControl3 : UserControl
    {
        private System.Threading.Semaphore m_recordingInitSem = new Semaphore(1, 1);

        // RCP opcodes
        private static readonly OpCode OpRecordingSpanMgr = (OpCode)171314224u;
        private static readonly OpCode OpRecordingStatus = (OpCode)177933360u;
        private static readonly OpCode OpNtpModeSync = (OpCode)52299825u;
        private static readonly OpCode OpDaylightSavingRead = (OpCode)159845424u;
        private static readonly OpCode OpDaylightSavingWrite = (OpCode)159845425u;
        private static readonly OpCode OpNtpServerWrite = (OpCode)38735921u;
        private static readonly OpCode OpUtcOffsetRead = (OpCode)52364336u;
        private static readonly OpCode OpUtcOffsetWrite = (OpCode)52364337u;
        private static readonly OpCode OpStartRecording = (OpCode)152240177u;
        private static readonly OpCode OpStopRecording = (OpCode)152305713u;
        private static readonly OpCode OpRecordScheduler = (OpCode)168496177u;
        private static readonly OpCode OpHdRecordProfileRead = (OpCode)168627248u;
        private static readonly OpCode OpHdRecordProfileWrite = (OpCode)168627249u;
        private static readonly OpCode OpVideoProcessingWrite = (OpCode)174391601u;
        private static readonly OpCode OpViprocMultiRead = (OpCode)134746160u;
        private static readonly OpCode OpViprocMultiWrite = (OpCode)134746161u;
        private static readonly OpCode OpViprocRead = (OpCode)134484016u;
        private static readonly OpCode OpViprocWrite = (OpCode)134484017u;
        /// <summary>
        /// Written to the transcoder with the seven-byte storage command built in
        /// OnAvailableStorageReadDone. Its write confirmation starts recording on the configured
        /// device, and an error on it shows the low status byte as a message.
        /// </summary>
        private static readonly OpCode OpStorageConfirmConfiguration = (OpCode)189860913u;

        // Parent panel
        private RemoteVideoDevice3 m_parent;

        // ConfAddRemoteDevice values of transcoder
        private ConfAddRemoteDevice[] m_remoteDeviceArray = new ConfAddRemoteDevice[4];

        // Devices to be configured
        private IDevice[] m_IDeviceArray = new IDevice[4];

        // Labels on the left side
        private ArrayList m_leftLabelList = new ArrayList();

        //Collection of control for configuration of devices
        private ArrayList m_controllsList = new ArrayList();

        //Block manager read from from devices
        private SpanManagerParser[] m_spanManagersforDeviceList = new SpanManagerParser[4];

        /// <summary>
        /// Fires every 500 ms from construction on, and OnRefreshTimeEvent turns each tick into a
        /// status refresh once loading is done. Freeze detaches its handler and OnHandleDestroyed
        /// stops it.
        /// </summary>
        private System.Timers.Timer m_refreshTimer;//Statuses from devices

        /// <summary>
        /// A single dialog instance is reused. Its FormData is read later in the chain
        /// (InitProfilesAndShedule and the profile rewrite in SetValue), so one OK in an
        /// "Initialize All" run applies the same choices to every queued device.
        /// </summary>
        private InitalizeRecordingDialog m_dialog;

        /// <summary>
        /// Set by CheckLoadStatus when the first load finishes and cleared by Reset. Until it is
        /// true, the timer issues no refresh reads.
        /// </summary>
        private bool m_inited; // Init is done after reads from transcoder, devices and storage
        /// <summary>
        /// Slot index of the device the init, start or stop chain is working on. Chain steps whose
        /// reply comes from the transcoder rather than the device, such as the UTC offset and
        /// daylight-saving reads, use this index to find the device to write to.
        /// </summary>
        private int m_currenttlyConfiguredDevice;

        /// <summary>
        /// Each ...ToSet flag says that a setting was requested in the dialog, and its ...Done
        /// partner turns true when that write is confirmed. CheckIfAllSettingCommited compares the
        /// pairs before storage preparation.
        /// </summary>
        private bool m_recordSheduleToSet;
        private bool m_recordSheduleToSetDone;
        private bool m_recordProfilesToSet;
        private bool m_recordProfilesToSetDone;
        private bool m_recordViprocModeToSet;
        private bool m_recordViprocModeToSetDone;

        /// <summary>
        /// Row titles in display order. They also serve as dictionary keys for each column's text
        /// boxes, so they must stay distinct after translation. Row 0 holds name and URL, and row 1
        /// holds the status text that DisableAllCtrlsForDevice overwrites and that gets coloured.
        /// </summary>
        private string[] m_devicesLabelsNames = new string[] { tr("Name"), tr("Status"), tr("Last error"), tr("Recording target"), tr("Bit rate"), tr("Packets recorded") };
        /// <summary>
        /// Entries 0 and 1 are dictionary keys for each column's two buttons. Entry 2 is only a
        /// caption the record button switches to, and OnButtonClicked picks the action by matching
        /// these captions.
        /// </summary>
        private string[] m_BtnLabels = new string[] { tr("Initialize Recording..."), tr("Start Recording"), tr("Stop Recording") };
        private string[] m_AllButtonsLabels = new string[] { tr("Initialize All...") };

        private IDevice m_transcoder;
        /// <summary>
        /// Queue of boxed slot indexes for "Initialize All". The head is the device being
        /// configured, and each finished or failed chain removes its slot and starts InitRecording
        /// on the next head.
        /// </summary>
        private ArrayList m_devicesToInit = new ArrayList();
        /// <summary>
        /// True only until the first device of an "Initialize All" run has passed the dialog, so
        /// the dialog appears once per run.
        /// </summary>
        private bool m_isFirstToInit;
        /// <summary>
        /// Per-slot counts for the initial load: reads expected, replies received and errors
        /// received. LoadValues sets the expected count to 2, SetValue and RWError increment the
        /// other two, and CheckLoadStatus zeros all three when the load completes.
        /// </summary>
        private int[] m_toLoadValues = new int[4];
        private int[] m_loadedValues = new int[4];
        private int[] m_loadErrors = new int[4];

        private StorageRecordingStatus.Status[] statusArray = new StorageRecordingStatus.Status[4];

        /// <summary>
        /// Replaced by a new instance in InitializeComponent, which also wires its Click and adds
        /// it to Controls. It stays disabled until a recording status arrives.
        /// </summary>
        private Design.IxdalinStyle2018.Button m_btnInitAll = new Design.IxdalinStyle2018.Button();
        private Design.IxdalinStyle2018.Button m_btnStartAll = new Design.IxdalinStyle2018.Button();

        private GroupBox m_devCfgGroup;
        private RecStatusControl[] m_recordingIcons = new RecStatusControl[4];

        private string m_tabName = tr("Remote Video Device");

        // Static layout stuff
        private int m_marginTop = 30;
        private int m_marginLeft = 30;
        private int m_marginBetweenCtrlsH = 20;
        private int m_marginBetweenCtrlsV = 15;
        /// <summary>
        /// Computed in the constructor: m_labelW from the widest row title, m_columnW from a fixed
        /// string of zeros.
        /// </summary>
        private int m_labelW;
        private int m_labelH = 18;
        private int m_columnW;
        private int m_btnH = 23;

        #region Initialization

        /// <summary>
        /// Translates a UI string with this class name as context. Every caption and message passes
        /// through it, and OnButtonClicked compares translated captions, so both sides of the
        /// comparison use the same translation.
        /// </summary>
        public static string tr(string text) => Translator.Translate("RemoteVideoDeviceControl3", text);

        /// <summary>
        /// Builds the whole grid before the parent is known. The order matters: the layout helpers
        /// need m_labelW and m_columnW, which are measured first, and the group box exists only
        /// after InitializeComponent.
        /// </summary>
        public RemoteVideoDeviceControl3(RemoteVideoDevice3 parent)
        {
            // Refresh icon timer
            m_refreshTimer = new System.Timers.Timer(500);
            // The handler is attached here and later detached and reattached by Freeze, while the
            // timer itself keeps running.
            m_refreshTimer.Elapsed += OnRefreshTimeEvent;
            m_refreshTimer.Enabled = true;

            m_dialog = new InitalizeRecordingDialog();

            // Calculate column and label width!
            TextBox txt = new TextBox();
            // Widths are measured with the font a new TextBox starts with.
            int maxWitdth = MeasureString.MeasureStringAndFont(m_devicesLabelsNames[0], txt.Font).ToSize().Width;
            for (int i = 1; i < m_devicesLabelsNames.Length; i++)
            {
                int width = MeasureString.MeasureStringAndFont(m_devicesLabelsNames[i], txt.Font).ToSize().Width;
                if (width > maxWitdth)
                {
                    maxWitdth = width;
                }
            }
            // Adds 20 percent slack to the widest title, so a widest title of 100 px gives a 120
            // px label column.
            m_labelW = (int)(maxWitdth * 1.2);
            // The device column width is the measured width of a fixed string of zeros,
            // independent of the values later shown.
            m_columnW = MeasureString.MeasureStringAndFont("0000000000000000000000000000000", txt.Font).ToSize().Width;

            InitializeComponent();

            // group
            m_devCfgGroup.Size = new Size(m_marginLeft + m_marginLeft + m_labelW + m_marginBetweenCtrlsV + (4 * (m_columnW + m_marginBetweenCtrlsV)), 478);
            m_devCfgGroup.Text = m_tabName;

            // The control is 20 px wider than the group and 478 + 7 px tall. The group width is
            // two left margins, the label column, a 15 px gap, and four device columns that each
            // add a 15 px gap.
            this.Size = new Size(10 + 10 + m_marginLeft + m_marginLeft + m_labelW + m_marginBetweenCtrlsV + (4 * (m_columnW + m_marginBetweenCtrlsV)), 478 + 7);

            // Create button all
            FormatButtonsForAll(m_btnInitAll, 0, 4, m_devicesLabelsNames.Length + 3);
            // FormatButtonsForAll placed this button under device column 4 in row 9 (six rows plus
            // three). With the extra 50 px it lands at y = 30 + 30 + 20 + 8 × 38 + 50 = 434.
            m_btnInitAll.Text = m_AllButtonsLabels[0];

            // For all devices
            for (int col = 0; col <= 4; col++)
            {
                // First column
                if (col == 0)
                {
                    // For every label
                    for (int row = 0; row < m_devicesLabelsNames.Length; row++)
                    {
                        // Create label
                        Label lbl = new Label();

                        // Format label
                        ForamtLabel(lbl, col, row, m_devicesLabelsNames[row], m_devicesLabelsNames[row]);

                        // Add label to column labels list
                        m_leftLabelList.Add(lbl);
                    }
                }
                else
                {
                    // Column 1 to 4 becomes slot 0 to 3. The dictionary maps each row title and
                    // the two button captions to their controls, and its position in
                    // m_controllsList is the slot index used everywhere else.
                    Dictionary<string, System.Windows.Forms.Control> column = new Dictionary<string, Control>();

                    // For every column
                    // For every label and textbox
                    for (int row = 0; row < m_devicesLabelsNames.Length; row++)
                    {
                        // Labes
                        TextBox txtInput = new TextBox();
                        // Rows 0 to 5 get read-only multiline boxes whose text stays empty until
                        // the first status reply fills it.
                        ForamtTextInput(txtInput, col, row, m_devicesLabelsNames[row], "");
                        column.Add(m_devicesLabelsNames[row], txtInput);
                    }

                    // Add button Initialize recording
                    Design.IxdalinStyle2018.Button btnInitRec = new Design.IxdalinStyle2018.Button();
                    // The init button sits in row 6 (y = 270) and the record button in row 7 (y =
                    // 308). The Tag of each is the slot index.
                    ForamtButton(btnInitRec, col, m_devicesLabelsNames.Length, m_BtnLabels[0], m_BtnLabels[0]);
                    // Every button of the grid shares OnButtonClicked, which tells them apart by
                    // caption and Tag.
                    btnInitRec.Click += this.OnButtonClicked;

                    column.Add(m_BtnLabels[0], btnInitRec);

                    // Add button Start/Stop recording
                    Design.IxdalinStyle2018.Button btnRec = new Design.IxdalinStyle2018.Button();
                    ForamtButton(btnRec, col, m_devicesLabelsNames.Length + 1, m_BtnLabels[1], m_BtnLabels[1], getRecordingIcon());
                    btnRec.Click += this.OnButtonClicked;

                    column.Add(m_BtnLabels[1], btnRec);

                    // Add column to list
                    m_controllsList.Add(column);

                    // Add icon for rec status
                    m_recordingIcons[col - 1] = new RecStatusControl();
                    // The status icon goes in row 8 (y = 346), horizontally centred in the column.
                    // LoadValues starts its logic once the slot has a device.
                    FormatRecoringStatucIcon(m_recordingIcons[col - 1], col, m_devicesLabelsNames.Length + 2);
                }
            }

            BackColor = System.Drawing.Color.Transparent;
            // Handlers and refreshes check this reference and its State, and skip all work while
            // it is null or frozen.
            m_parent = parent;

        }

        #region Desiging
        /// <summary>
        /// Creates the group box and a fresh init-all button. Hooks OnHandleDestroyed to both
        /// HandleDestroyed and Disposed, so the refresh timer stops on whichever comes first.
        /// </summary>
        private void InitializeComponent()
        {
            //Load Components
            this.m_devCfgGroup = new System.Windows.Forms.GroupBox();
            m_btnInitAll = new Design.IxdalinStyle2018.Button();
            this.SuspendLayout();

            //Setup Config Group
            this.m_devCfgGroup.Location = new System.Drawing.Point(4, 4);
            this.m_devCfgGroup.Name = "m_devCfgGroup";
            this.m_devCfgGroup.TabIndex = 0;
            this.m_devCfgGroup.TabStop = false;

            //Setup UserControl
            this.Name = "RemoteVideoDeviceControl3";

            //Setup BtnInitAll
            this.m_btnInitAll.Click += this.OnButtonClicked;

            //Link Components to UserControl
            this.Controls.Add(m_btnInitAll);

            this.ResumeLayout(false);

            this.HandleDestroyed += new EventHandler(this.OnHandleDestroyed);
            this.Disposed += new EventHandler(this.OnHandleDestroyed);
        }

        // Disable all controllls for the specified device
        private void DisableAllCtrlsForDevice(int deviceIndex, string message)
        {
            // The freeze check makes every grid change here a no-op while the parent panel is
            // frozen.
            if (m_parent == null || m_parent.State == ControlState.Freeze)
            {
                return;
            }

            // deviceIndex must be a slot number 0 to 3, the position of the column in
            // m_controllsList.
            Dictionary<string, System.Windows.Forms.Control> column = (Dictionary<String, Control>)m_controllsList[deviceIndex];
            for (int i = 0; i < m_devicesLabelsNames.Length; i++)
            {
                column[m_devicesLabelsNames[i]].Enabled = false;
                // Only the status row (index 1) receives the message, for example "Applying
                // changes". The next successful status reply re-enables the column and replaces
                // that text.
                if (i == 1)
                {
                    column[m_devicesLabelsNames[i]].Text = message;
                }
            }
            // Both buttons are disabled as well, so the column offers no action until a status
            // reply re-enables them.
            column[m_BtnLabels[0]].Enabled = false;
            column[m_BtnLabels[1]].Enabled = false;
        }

        // Clear all controllls for the specified device
        private void ClearAllCtrlsForDevice(int deviceIndex, string message)
        {
            // Clears the text of the six rows only; Enabled states and button captions stay as
            // they were. Because of the early return while frozen, Reset clears nothing visible
            // during a freeze.
            if (m_parent == null || m_parent.State == ControlState.Freeze)
            {
                return;
            }

            Dictionary<string, System.Windows.Forms.Control> column = (Dictionary<String, Control>)m_controllsList[deviceIndex];
            for (int i = 0; i < m_devicesLabelsNames.Length; i++)
            {
                column[m_devicesLabelsNames[i]].Text = "";
            }
        }

        private void DisableRecordButton(int deviceIndex)
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze)
            {
                return;
            }

            Dictionary<string, System.Windows.Forms.Control> column = (Dictionary<String, Control>)m_controllsList[deviceIndex];
            column[m_BtnLabels[1]].Enabled = false;
        }

        // Format the label...
        private void ForamtLabel(System.Windows.Forms.Label label, int col, int row, string name, string text)
        {
            // Row 0 sits at the top margin (y = 30) with a 30 px tall cell. Later rows start at 80
            // and step 38 px (18 px height plus a 20 px gap), so row 1 is at 80 and row 5 at 232.
            // Every layout helper repeats this formula, so rows line up across columns.
            int y = row == 0 ? m_marginTop : m_marginTop + 30 + m_marginBetweenCtrlsH + (row - 1) * (m_labelH + m_marginBetweenCtrlsH);

            // Labels are created with col 0, which gives x = 30.
            label.Location = new System.Drawing.Point(m_marginLeft + (col * (m_labelW + m_marginBetweenCtrlsV)), y);
            // Labels are created with col 0, so their names end in "-1".
            label.Name = name + (col - 1).ToString();
            int h = row == 0 ? 30 : m_labelH;

            label.Size = new System.Drawing.Size(m_labelW, h);
            label.Text = text;

            this.Controls.Add(label);
        }

        // Format the texbox...
        private void ForamtTextInput(TextBox tin, int col, int row, string name, string text)
        {
            int y = row == 0 ? m_marginTop : m_marginTop + 30 + m_marginBetweenCtrlsH + (row - 1) * (m_labelH + m_marginBetweenCtrlsH);

            // Device column c (1 to 4) starts after the label column and a 15 px gap, then steps
            // by the column width plus 15 px.
            tin.Location = new System.Drawing.Point(m_marginLeft + m_labelW + m_marginBetweenCtrlsV + ((col - 1) * (m_columnW + m_marginBetweenCtrlsV)), y);
            tin.Name = name + (col - 1).ToString();
            // Row 0 is 35 px tall because it shows two lines, the device name and its URL in
            // brackets, which Multiline allows.
            int h = row == 0 ? 35 : m_btnH;

            tin.Size = new System.Drawing.Size(m_columnW, h);
            tin.Text = text;
            tin.Enabled = true;
            // ReadOnly keeps the boxes from being edited while Enabled stays a separate switch,
            // toggled by the status and disable helpers.
            tin.ReadOnly = true;
            tin.Multiline = true;

            this.Controls.Add(tin);
        }

        // Format the button...
        private void ForamtButton(Design.IxdalinStyle2018.Button btn, int col, int row, string name, string text)
        {
            int y = row == 0 ? m_marginTop : m_marginTop + 30 + m_marginBetweenCtrlsH + (row - 1) * (m_labelH + m_marginBetweenCtrlsH);

            // The button is inset by 5 percent of the column width and is 90 percent wide, so it
            // is centred in its column.
            btn.Location = new System.Drawing.Point(m_marginLeft + m_labelW + m_marginBetweenCtrlsV + ((col - 1) * (m_columnW + m_marginBetweenCtrlsV)) + (int)(m_columnW * 0.05), y);
            btn.Name = name + (col - 1).ToString();
            // Tag carries the slot index that OnButtonClicked casts back to int.
            btn.Tag = col - 1;
            int h = row == 0 ? 30 : m_btnH;
            btn.Size = new System.Drawing.Size((int)(m_columnW * 0.9), h);
            btn.Text = text;
            // Buttons start disabled and are enabled by the first recording status reply for their
            // slot.
            btn.Enabled = false;
            this.Controls.Add(btn);
        }

        private void FormatRecoringStatucIcon(RecStatusControl rec, int col, int row)
        {
            int y = row == 0 ? m_marginTop : m_marginTop + 30 + m_marginBetweenCtrlsH + (row - 1) * (m_labelH + m_marginBetweenCtrlsH);

            // Centring subtracts half the icon's current width from half the column width.
            rec.Location = new System.Drawing.Point(m_marginLeft + m_labelW + m_marginBetweenCtrlsV + ((col - 1) * (m_columnW + m_marginBetweenCtrlsV)) + (m_columnW / 2 - rec.Width / 2), y);
            rec.Name = "recIcon" + (col - 1).ToString();
            rec.Tag = col - 1;
            this.Controls.Add(rec);
        }

        // Format the button for all btn
        private void FormatButtonsForAll(Design.IxdalinStyle2018.Button btn, int tag, int col, int row)
        {
            // Adds 50 px below the usual row position, leaving a gap between the device grid and
            // this button.
            int y = row == 0 ? m_marginTop : m_marginTop + 30 + m_marginBetweenCtrlsH + (row - 1) * (m_labelH + m_marginBetweenCtrlsH) + 50;

            btn.Location = new System.Drawing.Point(m_marginLeft + m_labelW + m_marginBetweenCtrlsV + ((col - 1) * (m_columnW + m_marginBetweenCtrlsV)) + (int)(m_columnW * 0.05), y);
            btn.Name = "DoAllBtn" + (col - 1).ToString();
            // Tag 0 is not read by the "Initialize All" branch of OnButtonClicked, which builds
            // its own queue.
            btn.Tag = tag;
            int h = row == 0 ? 30 : m_btnH;

            btn.Size = new System.Drawing.Size((int)(m_columnW * 0.9), h);
            // This helper does not add the button to Controls; InitializeComponent has already
            // done that.
            btn.Enabled = false;
        }

        // Format the button...
        private void ForamtButton(Design.IxdalinStyle2018.Button btn, int col, int row, string name, string text, System.Drawing.Image ico)
        {
            int y = row == 0 ? m_marginTop : m_marginTop + 30 + m_marginBetweenCtrlsH + (row - 1) * (m_labelH + m_marginBetweenCtrlsH);

            btn.Location = new System.Drawing.Point(m_marginLeft + m_labelW + m_marginBetweenCtrlsV + ((col - 1) * (m_columnW + m_marginBetweenCtrlsV)) + (int)(m_columnW * 0.05), y);
            btn.Name = name + (col - 1).ToString();
            // This overload uses the standard button height for every row.
            btn.Size = new System.Drawing.Size((int)(m_columnW * 0.9), m_btnH);
            btn.Text = text;
            btn.Tag = col - 1;
            btn.Enabled = false;
            this.Controls.Add(btn);
        }

        /// <summary>
        /// Builds a 16×16 record glyph from a theme image. It cuts out a square the size of the
        /// image height, starting at x = 138, and rescales it with high-quality interpolation.
        /// </summary>
        private System.Drawing.Image getRecordingIcon()
        {
            Bitmap bmp = (Bitmap)VdnAppearance.Appearance.GetImage("Button_Record.png");

            // Crop the image
            Rectangle cropRect = new Rectangle(138, 0, bmp.Height, bmp.Height); // change values as needed
            System.Drawing.Imaging.PixelFormat format = bmp.PixelFormat;
            Bitmap cropped = bmp.Clone(cropRect, format);

            Bitmap target = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(target))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                // Draw the given area (into the src image) to the graphics of the dst image:
                // change coords as needed
                g.DrawImage(cropped, new Rectangle(0, 0, 16, 16));
            }
            return target;
        }
        #endregion

        // OnButtonClicked event handler
        private void OnButtonClicked(object sender, EventArgs arg)
        {
            //How do we know witch button has been clicked?
            Design.IxdalinStyle2018.Button btn = (Design.IxdalinStyle2018.Button)sender;

            //How do we know witch column it belongs to?
            int column = (int)btn.Tag;

            // The action is chosen by caption. The record button's caption alternates between
            // Start and Stop with the recording state, so the same button starts or stops.
            // Contains is used, so no caption may contain another.
            if (btn.Text.Contains(m_BtnLabels[0]))
            {
                // Passes the slot straight to InitRecording; SyncTimeOnRemoteDevice later sets
                // m_currenttlyConfiguredDevice from the device.
                InitRecording(column);
            }
            else if (btn.Text.Contains(m_BtnLabels[1]))
            {
                // The configured slot is set first because the confirmation handlers read it. The
                // column shows "Applying changes" and stays disabled until the next status reply.
                m_currenttlyConfiguredDevice = column;
                DisableAllCtrlsForDevice(column, tr("Applying changes"));
                StartRecording(column);
            }
            else if (btn.Text.Contains(m_BtnLabels[2]))
            {
                m_currenttlyConfiguredDevice = column;
                DisableAllCtrlsForDevice(column, tr("Applying changes"));
                StopRecording(column);
            }
            else if (btn.Text.Contains(m_AllButtonsLabels[0]))
            {
                //Catch the devices to initare and init them...
                for (int i = 0; i < m_IDeviceArray.Length; i++)
                {
                    // Every slot holding a device is queued in slot order. The first goes through
                    // InitRecording with m_isFirstToInit set, so the dialog is shown for it and
                    // its choices are reused for the rest.
                    if (m_IDeviceArray[i] != null) //we have a device
                    {
                        m_devicesToInit.Add(i);
                    }
                }
                if (m_devicesToInit.Count > 0)
                {
                    m_isFirstToInit = true;
                    InitRecording((int)m_devicesToInit[0]);
                }
            }
        }

        /// <summary>
        /// Stops the refresh timer when the window handle goes away or the control is disposed.
        /// </summary>
        private void OnHandleDestroyed(object source, EventArgs arg)
        {
            m_refreshTimer.Enabled = false;
            m_refreshTimer.Stop();
        }

        /// <summary>
        /// Elapsed is raised without a synchronizing object, on a pool thread, so the handler first
        /// bails out if the control is disposed or has no handle.
        /// </summary>
        private void OnRefreshTimeEvent(object source, ElapsedEventArgs e)
        {
            if (this.IsDisposed || this.Disposing || this.IsHandleCreated == false)
            {
                return;
            }

            // Refreshes start only after the first load has completed, and only while the panel is
            // not frozen.
            if (m_inited && m_parent.State != ControlState.Freeze)
            {
                for (int i = 0; i < m_toLoadValues.Length; i++)
                {
                    // A slot still awaiting its initial replies postpones the refresh, so periodic
                    // replies do not mix into the load counts.
                    if (m_toLoadValues[i] > 0) return;
                }

                this.RefreshValues();
            }
        }
        #endregion

        #region Private methods

        // Helperfunction to find a device
        private IDevice GetDevice(string url, int port, string mac)
        {
            // Tries the URL against the device manager as IP address, domain name, URL and URL ID,
            // and stops at the first hit.
            IDevice dev = DeviceManager.GetDeviceByIpAddress(url);
            if (dev == null)
            {
                dev = DeviceManager.GetDeviceByDomainName(url);
            }
            if (dev == null)
            {
                dev = DeviceManager.GetDeviceByUrl(url);
            }
            if (dev == null)
            {
                dev = DeviceManager.GetDeviceByUrlID(url);
            }

            // A remote device reached through a forwarded port of the transcoder is looked up
            // again as "transcoder host:port". A port of 0 skips this step.
            if (m_transcoder != null && port != 0) //Search the recording target on the transcoders port (VIP device via port forwarding)
            {
                if (dev == null)
                {
                    dev = DeviceManager.GetDeviceByUrl(m_transcoder.URL.Host + ":" + port);
                }

                if (dev == null)
                {
                    dev = DeviceManager.GetDeviceByUrlID(m_transcoder.URL.Host + ":" + port);
                }

                if (dev == null)
                {
                    dev = DeviceManager.GetDeviceByUrlID(m_transcoder.URL.Host + ":" + port);
                }
            }

            // The MAC address is the last resort; a null MAC skips it, and null is returned when
            // nothing matched.
            if (dev == null && mac != null)
            {
                dev = DeviceManager.GetDeviceByMacAddress(mac);
            }
            if (dev != null)
            {
                return dev;
            }

            return null;
        }

        // Get recording target device
        private IDevice GetDeviceByIndex(ushort index)
        {
            // Check bounds
            if (index < 0 || index >= m_IDeviceArray.Length)
            {
                return null;
            }
            if (m_IDeviceArray[index] != null)
            {
                return m_IDeviceArray[index];
            }
            if (index >= m_remoteDeviceArray.Length)
            {
                return null;
            }
            if (GetDevice(m_remoteDeviceArray[index].URL, m_remoteDeviceArray[index].HttpForwarderPort, m_remoteDeviceArray[index].MAC) != null)
            {
                return GetDevice(m_remoteDeviceArray[index].URL, m_remoteDeviceArray[index].HttpForwarderPort, m_remoteDeviceArray[index].MAC);
            }

            return DeviceManager.GetDeviceByUrlID(m_remoteDeviceArray[index].URL);
        }

        // Get recording target device
        private IDevice GetDeviceByIndex(int index)
        {
            return GetDeviceByIndex((ushort)index);
        }

        // If recording is running returns 1 else returns 0
        private int CheckRecordingState(IDevice dev, int recordingID)
        {
            if (dev.RecordingManager.RecordingRunning())
            {
                return 1;
            }

            return 0;
        }

        // Find if the device with remote api exist
        private ushort FindDeviceIndex(IDevice dev)
        {
            // Returns the first slot holding a device with the same URL ID, and 0 when none does.
            // SetValue and RWError use that value only when CountDevices found no match.
            ushort result = 0;

            for (int i = 0; i < m_IDeviceArray.Length; i++)
            {
                if (m_IDeviceArray[i] != null && dev.URL.ID.Equals(m_IDeviceArray[i].URL.ID))
                {
                    return (ushort)(i);
                }
            }

            return result;
        }

        /// <summary>
        /// Counts slots whose device has the same URL ID, since one device can fill several slots.
        /// </summary>
        private int CountDevices(IDevice dev)
        {
            ushort result = 0;

            for (int i = 0; i < m_IDeviceArray.Length; i++)
            {
                if (m_IDeviceArray[i] != null && dev.URL.ID.Equals(m_IDeviceArray[i].URL.ID))
                {
                    result++;
                }
            }

            return result;
        }

        /// <summary>
        /// Collects those slot indexes in ascending order. count must come from CountDevices so
        /// that the array is filled exactly.
        /// </summary>
        private int[] FindDeviceIndexes(IDevice dev, int count)
        {
            int[] result = new int[count];
            int recIndex = 0;
            for (int i = 0; i < m_IDeviceArray.Length; i++)
            {
                if (m_IDeviceArray[i] != null && dev.URL.ID.Equals(m_IDeviceArray[i].URL.ID))
                {
                    result[recIndex++] = i;
                }
            }

            return result;
        }

        //vraca index device-a
        private int GetIndexOfDevice(IDevice device)
        {
            // Returns the first matching slot, or -1 when the device is in no slot.
            for (int i = 0; i < m_IDeviceArray.Length; i++)
            {
                if (m_IDeviceArray[i] != null && device.URL.ID == m_IDeviceArray[i].URL.ID)
                {
                    return i;
                }
            }
            return -1;
        }
        #endregion

        #region Handlers of value retreived from remote device
        // DeviceValueReceivedReadSpanMenager handler
        private void DeviceValueReceivedReadSpanMenager(object val, ValueOptions vo, int devIndex)
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze)
            {
                return;
            }

            // Stores the parsed block manager for the slot. InitRecording reads it to decide
            // whether a recording is already configured, and reports an error while it is still
            // null.
            SpanManagerParser spM = new SpanManagerParser((byte[])val);
            m_spanManagersforDeviceList[devIndex] = spM;
        }

        // DeviceValueReceivedReadRecordingStatus handler
        private void DeviceValueReceivedReadRecordingStatus(object val, ValueOptions vo, int devIndex)
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze)
            {
                return;
            }

            // The reply bytes are parsed into a status structure and then turned into
            // RemoteVideoDeviceStatus, whose GetElementByIndex supplies the text for rows 1 to 5.
            RecordingStatusStruct recStatus = RecordingStatusParser.RecordingStatusParse((byte[])val);
            RemoteVideoDeviceStatus rds = new RemoteVideoDeviceStatus(
                    devIndex,
                    vo.Device.Name,
                    vo.Device.URL.IpAddress,
                    StorageRecordingStatus.GetStatusString((Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.RemoteVideoDevice.StorageRecordingStatus.Status)recStatus.m_Status),
                    0,
                    recStatus.m_Error != 0 ? StorageStatus.GetErrorString((StorageStatus.Error)recStatus.m_Error, -1) : tr("None"),
                    NetUtil.GetIpAddressString(recStatus.m_currentRecordingSpan.m_IP),
                    (int)recStatus.m_currentRecordingSpan.m_TargetIndex,
                    (int)recStatus.m_currentRecordingSpan.m_Lun,
                    (int)recStatus.m_currentRecordingSpan.m_SpanIndex,
                    recStatus.m_Datarate.ToString() + " kbps",
                    (int)recStatus.m_PacketAllocNoWait,
                    (int)recStatus.m_PacketAllocWait,
                    (int)recStatus.m_PacketsRecorded,
                    recStatus.m_PacketsLost.ToString(),
                    0,
                    0);
            //Enable button init all
            m_btnInitAll.Enabled = true;
            m_btnStartAll.Enabled = true;

            // Updates the slot's column; the name row shows "device name\r\n(URL)" from the stored
            // remote entry.
            Dictionary<string, System.Windows.Forms.Control> column = (Dictionary<String, Control>)m_controllsList[devIndex];
            if (m_remoteDeviceArray[devIndex] != null)
            {
                column[m_devicesLabelsNames[0]].Enabled = true;
                // Text is assigned only when it differs, as in the loop below.
                if (column[m_devicesLabelsNames[0]].Text != m_remoteDeviceArray[devIndex].DeviceName + "\r\n(" + m_remoteDeviceArray[devIndex].URL + ")")
                {
                    column[m_devicesLabelsNames[0]].Text = m_remoteDeviceArray[devIndex].DeviceName + "\r\n(" + m_remoteDeviceArray[devIndex].URL + ")";
                }
            }
            // Rows 1 to 5 are enabled again here, undoing DisableAllCtrlsForDevice.
            for (int i = 1; i < m_devicesLabelsNames.Length; i++)
            {
                column[m_devicesLabelsNames[i]].Enabled = true;
                if (column[m_devicesLabelsNames[i]].Text != rds.GetElementByIndex(i))
                {
                    column[m_devicesLabelsNames[i]].Text = rds.GetElementByIndex(i);
                    if (i == 1)
                    {
                        // The status row colour is reset to the name row's colour and then set for
                        // three states: Tomato for recording, PaleGreen for ready and DarkGray for
                        // initializing. The colour changes only together with the status text.
                        column[m_devicesLabelsNames[i]].BackColor = column[m_devicesLabelsNames[0]].BackColor;
                        if (recStatus.m_Status == (byte)StorageRecordingStatus.Status.RECORDING)
                        {
                            column[m_devicesLabelsNames[i]].BackColor = System.Drawing.Color.Tomato;
                        }
                        if (recStatus.m_Status == (byte)StorageRecordingStatus.Status.READY)
                        {
                            column[m_devicesLabelsNames[i]].BackColor = System.Drawing.Color.PaleGreen;
                        }
                        if (recStatus.m_Status == (byte)StorageRecordingStatus.Status.INITIALIZING)
                        {
                            column[m_devicesLabelsNames[i]].BackColor = System.Drawing.Color.DarkGray;
                        }
                    }
                }
            }

            // Both buttons come back on every status reply. The record button shows "Stop
            // Recording" while the device is ready or recording and "Start Recording" otherwise,
            // which OnButtonClicked uses to choose the action.
            column[m_BtnLabels[0]].Enabled = true;
            column[m_BtnLabels[1]].Enabled = true;
            column[m_BtnLabels[1]].Text = (recStatus.m_Status == (byte)StorageRecordingStatus.Status.READY || recStatus.m_Status == (byte)StorageRecordingStatus.Status.RECORDING) ? m_BtnLabels[2] : m_BtnLabels[1];
        }

        // Read the span manager...
        private void ReadSpanManager(IDevice dev, int recording)
        {
            if (dev == null)
            {
                return;
            }

            // Reads the span manager for the given recording number (all callers pass 1); the
            // reply reaches SetValue through OnValueResponse.
            dev.ReadDeviceValue(OpRecordingSpanMgr, (ushort)recording, m_parent.GetValueOptions(this.OnValueResponse, null));
        }

        // Read from remote device...
        private void ReadRecordingStatus(IDevice dev)
        {
            if (dev == null)
            {
                return;
            }

            // The request is a 52-byte payload with the first two bytes set to 1 and the rest
            // zero, sent as octet data under sub-index 1.
            byte[] request = new byte[52];
            request[0] = 0x01;
            request[1] = 0x01;

            dev.ReadDeviceValue(
                OpRecordingStatus,
                (ushort)1,
                request,
                RcppDataType.POctet,
                m_parent.GetValueOptions(this.OnValueResponse, null));
        }

        // Write to Remote device
        private void SetNtpSyncModeForDevice(IDevice dev, uint value)
        {
            if (dev == null)
            {
                return;
            }

            // Confirmation of this write makes ValueWritten call InitProfilesAndShedule, which
            // ends the time part of the chain.
            dev.WriteDeviceValue(
                OpNtpModeSync,
                (ushort)0,
                1,
                m_parent.GetValueOptions(this.OnValueResponse, null));
        }

        // Write to Remote device
        private void SetDayLightSaveTimeForDevice(IDevice dev, byte[] table)
        {
            if (dev == null)
            {
                return;
            }

            // Copies the daylight-saving table read from the transcoder to the device. Its
            // confirmation triggers the NTP sync mode write.
            dev.WriteDeviceValue(
                OpDaylightSavingWrite,
                (ushort)1,
                table,
                m_parent.GetValueOptions(this.OnValueResponse, null));
        }

        // Read from remote device
        private void GetDayLightSaveTimeForDevice(IDevice dev)
        {
            if (dev == null)
            {
                return;
            }

            // In the chain this is called on the transcoder, and SetValue forwards the reply to
            // the configured device.
            dev.ReadDeviceValue(
                OpDaylightSavingRead,
                (ushort)1,
                m_parent.GetValueOptions(this.OnValueResponse, null));
        }

        // Write to remote device
        private void SetNTPserverForDevice(IDevice dev, string serverIP)
        {
            if (dev == null)
            {
                return;
            }

            // Writes the transcoder's IP address as the device's NTP server. This is the first
            // write of the init chain, and its confirmation triggers reading the transcoder's UTC
            // offset.
            dev.WriteDeviceValue(
                OpNtpServerWrite,
                (ushort)1,
                m_transcoder.URL.IpAddress,
                m_parent.GetValueOptions(this.OnValueResponse, null));
        }

        // Write to remote device
        private void SetTimeZoneOffsetForDevice(IDevice dev, int offset)
        {
            if (dev == null)
            {
                return;
            }

            // Its confirmation triggers reading the daylight-saving table from the transcoder.
            dev.WriteDeviceValue(
                OpUtcOffsetWrite,
                (ushort)1,
                offset,
                m_parent.GetValueOptions(this.OnValueResponse, null));
        }

        // Read from remote device
        private void GetTimeZoneOffsetForDevice(IDevice dev)
        {
            if (dev == null)
            {
                return;
            }

            // In the chain this targets the transcoder, and SetValue writes the returned offset to
            // the configured device.
            dev.ReadDeviceValue(
                OpUtcOffsetRead,
                (ushort)1,
                m_parent.GetValueOptions(this.OnValueResponse, null));
        }

        // Write to transcoder
        private void StartRecording(int deviceIndex)
        {
            // Ignores slots outside 0 to 3 and slots without a device.
            if (deviceIndex < 0 || deviceIndex >= m_IDeviceArray.Length || m_IDeviceArray[deviceIndex] == null)
            {
                return;
            }

            // The confirmation reaches ValueWritten, which advances an "Initialize All" queue; the
            // column is refreshed by the next status reply.
            m_IDeviceArray[deviceIndex].WriteDeviceValue(
                OpStartRecording,
                (ushort)1,
                1,
                m_parent.GetValueOptions(this.OnValueResponse, null));
        }

        // Write to transcoder
        private void StopRecording(int index)
        {
            if (index < 0 || index >= m_IDeviceArray.Length || m_IDeviceArray[index] == null)
            {
                return;
            }

            // A stop confirmation has no follow-up step, and the timer's next status read restores
            // the column.
            m_IDeviceArray[index].WriteDeviceValue(
                OpStopRecording,
                (ushort)1,
                1,
                m_parent.GetValueOptions(this.OnValueResponse, null));
        }

        // Read from transcoder
        private void PrepareRecording(int deviceIndex)
        {
            // Starts the storage part of the chain on the transcoder. The managed storage list is
            // read first, then the available storage list, and only then is the storage command
            // written.
            StorageList storageList = new StorageList(m_transcoder);
            storageList.ManagedStorageReadDone += OnManagedStorageReadDone;

            storageList.UpdateManagedStorageList();
        }

        // Wrire to remote device
        private void SetRecordShedule(IDevice dev, byte profile)
        {
            if (dev == null)
            {
                return;
            }

            // One byte per hour for each day of the week, twice: 24 × 7 × 2 = 336 bytes, all
            // holding the same value.
            byte[] table = new byte[24 * 7 * 2];
            for (int i = 0; i < table.Length; i++)
            {
                // With profile 1, as passed by InitProfilesAndShedule, each byte becomes (1 << 4)
                // | 1 = 0x11.
                table[i] = (byte)((profile << 4) | profile); //MSB is main profile and LSB is mobile profile
            }
            dev.WriteDeviceValue(
                OpRecordScheduler,
                (ushort)1,
                table,
                m_parent.GetValueOptions(this.OnValueResponse, null));
        }

        // Read from device
        private void GetHdRecordProfilesDevice(IDevice dev)
        {
            if (dev == null)
            {
                return;
            }

            // The reply is edited in SetValue and written back with SetHdRecordProfilesDevice.
            dev.ReadDeviceValue(
                OpHdRecordProfileRead,
                (ushort)1,
                m_parent.GetValueOptions(this.OnValueResponse, null));
        }

        // Write to transcoder
        private void SetHdRecordProfilesDevice(IDevice dev, object val)
        {
            if (dev == null)
            {
                return;
            }

            // Its confirmation sets m_recordProfilesToSetDone.
            dev.WriteDeviceValue(
                OpHdRecordProfileWrite,
                (ushort)1,
                val,
                m_parent.GetValueOptions(this.OnValueResponse, null));
        }

        // Write viproc mode for transcoder (from nomerous devices settings)
        private void SetViprocModeForDevice(IDevice dev)
        {
            if (dev == null)
            {
                return;
            }

            // Its confirmation triggers reading the video-processing library names.
            dev.WriteDeviceValue(OpVideoProcessingWrite, (ushort)1, 1, m_parent.GetValueOptions(this.OnValueResponse, null));
        }

        // Read viproc dll names (for one video source) from transcoder
        private void GetViprocDLLsNames(IDevice dev)
        {
            if (dev == null)
            {
                return;
            }

            // The reply is handled in SetValue, which picks one name and writes it with
            // SetViprocDLLName.
            dev.ReadDeviceValue(OpViprocMultiRead, (ushort)1, m_parent.GetValueOptions(this.OnValueResponse, null));
        }

        // Set viproc dll names (for one video source) for transcoder
        private void SetViprocDLLsNames(IDevice dev, object val)
        {
            if (dev == null)
            {
                return;
            }

            dev.WriteDeviceValue(OpViprocMultiWrite, (ushort)1, val, m_parent.GetValueOptions(this.OnValueResponse, null));
        }

        // Read viproc dll names from single video source for transcoder
        private void GetViprocDLLName(IDevice dev)
        {
            if (dev == null)
            {
                return;
            }

            dev.ReadDeviceValue(OpViprocRead, (ushort)1, m_parent.GetValueOptions(this.OnValueResponse, null));
        }

        // Write viproc dll name for one video source for transcoder
        private void SetViprocDLLName(IDevice dev, object val)
        {
            if (dev == null)
            {
                return;
            }

            // Its confirmation sets m_recordViprocModeToSetDone.
            dev.WriteDeviceValue(OpViprocWrite, (ushort)1, val, m_parent.GetValueOptions(this.OnValueResponse, null));
        }

        // Read response
        public void SetValue(string id, object val, ValueOptions vo)
        {
            // Entry point for successful read replies, reached through the queued dispatch in
            // OnValueResponse. Replies are ignored while frozen.
            if (m_parent == null || m_parent.State == ControlState.Freeze)
            {
                return;
            }

            // A reply is applied to every slot that holds the replying device; when none matches,
            // the list falls back to FindDeviceIndex's result, 0.
            int numDevices = CountDevices(vo.Device);
            int devIndex = FindDeviceIndex(vo.Device);
            int[] devIndexes;
            if (numDevices > 0)
            {
                devIndexes = FindDeviceIndexes(vo.Device, numDevices);
            }
            else
            {
                devIndexes = new int[1];
                devIndexes[0] = devIndex;
            }

            // Handle recording status
            if (RcppUtil.IsEqualTag(id, OpRecordingStatus))
            {
                for (int i = 0; i < devIndexes.Length; i++)
                {
                    int devInd = devIndexes[i];
                    this.DeviceValueReceivedReadRecordingStatus(val, vo, devInd);
                    // Each reply counts towards the slot's expected load replies, and
                    // CheckLoadStatus is called after every one.
                    m_loadedValues[devInd]++;
                }
                CheckLoadStatus();
            }

            // Handle span manager
            if (RcppUtil.IsEqualTag(id, OpRecordingSpanMgr))
            {
                for (int i = 0; i < devIndexes.Length; i++)
                {
                    int devInd = devIndexes[i];
                    this.DeviceValueReceivedReadSpanMenager(val, vo, devInd);
                    m_loadedValues[devInd]++;
                }
                CheckLoadStatus();
            }

            // Handle date and time
            if (RcppUtil.IsEqualTag(id, OpUtcOffsetRead))
            {
                // The UTC offset came from the transcoder and is written to the device of the
                // configured slot, which continues the chain.
                IDevice dev = m_IDeviceArray[m_currenttlyConfiguredDevice];
                this.SetTimeZoneOffsetForDevice(dev, (int)val);
            }
            if (RcppUtil.IsEqualTag(id, OpDaylightSavingRead))
            {
                // The daylight-saving table from the transcoder is written to the configured
                // slot's device in the same way.
                IDevice dev = m_IDeviceArray[m_currenttlyConfiguredDevice];
                this.SetDayLightSaveTimeForDevice(dev, (byte[])val);
            }

            // Handle viproc
            if (RcppUtil.IsEqualTag(id, OpViprocMultiRead))
            {
                // The semicolon-separated list is scanned for entries containing "viproc_s", and
                // the last such entry wins; otherwise the default name is written. For
                // "a;viproc_sx;b" the name becomes "viproc_sx".
                string[] arrOfStr = (val as string).Split(';');
                string mdDLLName = "viproc";
                for (int i = 0; i < arrOfStr.Length; ++i)
                {
                    if (arrOfStr[i].Contains("viproc_s"))
                    {
                        mdDLLName = arrOfStr[i];
                    }
                }
                SetViprocDLLName(vo.Device, mdDLLName);
            }


            //3 hd rec profiles (and if motion dedection selsected 2 and more) for removed device
            if (RcppUtil.IsEqualTag(id, OpHdRecordProfileRead))
            {
                ArrayList profileList = new ArrayList();
                byte[] responce = val as byte[];

                // Create memory stream and binary reader for processing data.
                MemoryStream ms = new MemoryStream(responce);
                BinaryReader binReader = new BinaryReader(ms);

                // The reply is cut into 56-byte profiles, so 168 bytes give 3. Only the first
                // profile is changed.
                int numOfProfiles = (val as byte[]).Length / 56;
                for (int i = 0; i < numOfProfiles; i++)
                {
                    byte[] profileData = new byte[56];
                    profileData = binReader.ReadBytes(56);
                    profileList.Add(profileData);
                }

                // ReadBytes returns a new array, so the first profile is edited as a copy and
                // copied back into the reply buffer below.
                byte[] workProfile = profileList[0] as byte[];
                // Recording mode index 0 in the dialog selects motion detection, which sets the
                // marked bytes; any other mode clears them.
                bool motionDetectionIsSelected = m_dialog.FormData.RecordingModeIndex == 0;
                workProfile[0] = motionDetectionIsSelected ? (byte)0x11 : (byte)0x00;
                workProfile[1] = 0x01;
                workProfile[2] = 0x01;
                workProfile[40] = 0x00;
                workProfile[41] = motionDetectionIsSelected ? (byte)0x05 : (byte)0x00;//framesRecordingLenght
                workProfile[42] = 0x00;
                workProfile[43] = motionDetectionIsSelected ? (byte)0x05 : (byte)0x00;//framesRecordingLenght
                for (int i = 44; i < 56; i++)
                {
                    workProfile[i] = motionDetectionIsSelected ? (byte)0xFF : (byte)0x00;  //all fields except focus
                }

                // The edited first profile overwrites bytes 0 to 55 of the original buffer. The
                // whole buffer, with the other profiles unchanged, is then written back.
                Buffer.BlockCopy(workProfile, 0, responce, 0, workProfile.Length);
                SetHdRecordProfilesDevice(vo.Device, responce);
            }
        }

        /// <summary>
        /// Decides whether the initial load of all slots is finished. A slot is pending while
        /// replies plus errors are fewer than expected, and it counts as failed when errors fill
        /// the gap. Example: two slots expect 2 each; slot 0 has 2 replies and slot 1 has 1 reply
        /// and 1 error. The load completes with an error, and the parent gets ReadWriteError
        /// instead of the value-received event.
        /// </summary>
        private void CheckLoadStatus()
        {
            bool isLoadComplete = false;
            bool noErrors = true;
            // Nothing completes unless some slot expects replies, so refresh replies that arrive
            // with all expectations at zero change nothing here.
            for (int i = 0; i < m_toLoadValues.Length; i++)
            {
                if (m_toLoadValues[i] > 0)
                {
                    isLoadComplete = true;
                }
            }
            for (int i = 0; i < m_toLoadValues.Length; i++)
            {
                if (m_loadedValues[i] < m_toLoadValues[i])
                {
                    if (m_loadedValues[i] + m_loadErrors[i] >= m_toLoadValues[i])
                    {
                        noErrors = false;
                    }
                    else
                    {
                        isLoadComplete = false;
                    }
                }
            }

            if (isLoadComplete)
            {
                for (int i = 0; i < m_toLoadValues.Length; i++)
                {
                    // All counters are zeroed together, which also lets OnRefreshTimeEvent start
                    // periodic refreshes.
                    m_loadedValues[i] = m_loadErrors[i] = m_toLoadValues[i] = 0;
                }
                m_inited = true;

                if (noErrors)
                {
                    m_parent.SendEventValueReceived();
                }
                else
                {
                    m_parent.ReadWriteError = true;
                }
            }
        }

        // Read/write response function
        private void OnValueResponse(string id, object val, ValueOptions vo)
        {
            // Errors are checked first, then writes, and only successful reads reach SetValue.
            Action action = () =>
            {
                // Check for errors
                if (vo.Error)
                {
                    this.RWError(id, vo);
                }
                else if (!vo.IsReadOperation)
                {
                    this.ValueWritten(id, vo);
                }
                else
                {
                    this.SetValue(id, val, vo);
                }
            };

            // The dispatch is queued through DeviceManager.SynchronizingObject instead of running
            // on the calling thread.
            DeviceManager.SynchronizingObject.BeginInvoke(action, null);
        }

        // Value written to a device event handler
        public void ValueWritten(string id, ValueOptions vo)
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze)
            {
                return;
            }

            // Write confirmations drive the init chain in this order: NTP server, then read the
            // transcoder's UTC offset, which SetValue writes to the device. Next comes a read of
            // the transcoder's daylight saving, which SetValue writes to the device, then NTP sync
            // mode, then InitProfilesAndShedule.
            if (RcppUtil.IsEqualTag(id, OpNtpServerWrite))
            {
                GetTimeZoneOffsetForDevice(m_transcoder);
            }

            if (RcppUtil.IsEqualTag(id, OpUtcOffsetWrite))
            {
                GetDayLightSaveTimeForDevice(m_transcoder);
            }

            if (RcppUtil.IsEqualTag(id, OpDaylightSavingWrite))
            {
                SetNtpSyncModeForDevice(vo.Device, 1);
            }

            if (RcppUtil.IsEqualTag(id, OpNtpModeSync))
            {
                this.InitProfilesAndShedule(vo.Device);
            }

            // Video processing is a three-step branch: this write, then the library-name read,
            // then the single-name write handled below.
            if (RcppUtil.IsEqualTag(id, OpVideoProcessingWrite))
            {
                GetViprocDLLsNames(vo.Device);
            }

            // Each requested setting marks itself done. Whichever requested write is confirmed
            // last finds CheckIfAllSettingCommited true and starts storage preparation.
            if (RcppUtil.IsEqualTag(id, OpViprocWrite))
            {
                this.m_recordViprocModeToSetDone = true;
                if (CheckIfAllSettingCommited())
                {
                    PrepareRecording(m_currenttlyConfiguredDevice);
                }
            }

            if (RcppUtil.IsEqualTag(id, OpHdRecordProfileWrite))
            {
                this.m_recordProfilesToSetDone = true;
                if (CheckIfAllSettingCommited())
                {
                    PrepareRecording(m_currenttlyConfiguredDevice);
                }
            }

            if (RcppUtil.IsEqualTag(id, OpRecordScheduler))
            {
                this.m_recordSheduleToSetDone = true;
                if (CheckIfAllSettingCommited())
                {
                    PrepareRecording(m_currenttlyConfiguredDevice);
                }
            }

            // The transcoder accepted the storage command, so recording is started on the
            // configured device.
            if (RcppUtil.IsEqualTag(id, OpStorageConfirmConfiguration))
            {
                StartRecording(m_currenttlyConfiguredDevice);
            }

            // Start recording ends a chain. In an "Initialize All" run the finished slot leaves
            // the queue and the next head begins. ArrayList.Remove compares the boxed slot numbers
            // by value.
            if (RcppUtil.IsEqualTag(id, OpStartRecording))//start
            {
                if (m_devicesToInit != null && m_devicesToInit.Count > 0)
                {
                    m_devicesToInit.Remove(m_currenttlyConfiguredDevice);
                    if (m_devicesToInit.Count > 0)
                    {
                        this.InitRecording((int)m_devicesToInit[0]);
                    }
                }
            }
        }

        // RW error handler
        public void RWError(string id, ValueOptions vo)
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze)
            {
                return;
            }

            // Applies the error to the same set of slots that SetValue would use.
            int numDevices = CountDevices(vo.Device);
            int devIndex = FindDeviceIndex(vo.Device);
            int[] devIndexes;
            if (numDevices > 0)
            {
                devIndexes = FindDeviceIndexes(vo.Device, numDevices);
            }
            else
            {
                devIndexes = new int[1];
                devIndexes[0] = devIndex;
            }

            // Handle recording status
            if (RcppUtil.IsEqualTag(id, OpRecordingStatus))
            {
                for (int i = 0; i < devIndexes.Length; i++)
                {
                    int devInd = devIndexes[i];
                    // The column is greyed out with a reason, and the error lets CheckLoadStatus
                    // complete the load with errors.
                    this.DisableAllCtrlsForDevice(devInd, tr("Recording status unknown"));
                    // The error is counted once for each matching slot.
                    m_loadErrors[devInd]++;
                }
                CheckLoadStatus();
            }

            // Recording error
            if (RcppUtil.IsEqualTag(id, OpRecordingSpanMgr))
            {
                for (int i = 0; i < devIndexes.Length; i++)
                {
                    int devInd = devIndexes[i];
                    this.DisableAllCtrlsForDevice(devInd, tr("Block manager unknown"));
                    m_loadErrors[devInd]++;
                }
                CheckLoadStatus();
            }


            // This runs on any read or write error except the periodic status reads, so a failing
            // device is dropped from the init-all queue and the next queued device is started.
            // Without it the chain would stall.
            if (m_devicesToInit != null && m_devicesToInit.Count > 0 &&
                !RcppUtil.IsEqualTag(id, OpRecordingStatus) && !RcppUtil.IsEqualTag(id, OpRecordingSpanMgr))
            {
                m_devicesToInit.Remove(m_currenttlyConfiguredDevice);
                if (m_devicesToInit.Count > 0)
                {
                    this.InitRecording((int)m_devicesToInit[0]);
                }
            }


            // Prepare recodring
            if (RcppUtil.IsEqualTag(id, OpStorageConfirmConfiguration))
            {
                // Only the low byte of the reply status is turned into a message; the text names
                // the slot index.
                ushort error = (byte)(vo.Status & 0xFF);
                string errorMessage = string.Format(tr("During preparation to recording of device {0} the following errors have occurred:"), m_currenttlyConfiguredDevice) + "\r\n";
                errorMessage += PrepareToRecordingError.GetStatusString((PrepareToRecordingError.Status)(byte)error);
                TopMostMessageBox.Show(tr(errorMessage), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        #endregion

        #region Private helper methodees

        // Initialize recording on the device
        private void InitRecording(int index)
        {
            // Runs the dialog and starts the time-sync chain for one slot, or skips the slot
            // within an "Initialize All" run. Skipped slots leave the queue, and the next head is
            // tried recursively.
            bool goOn = false;

            SpanManagerParser spMan = m_spanManagersforDeviceList[index];
            // Without a block manager from the status reads there is nothing to compare, so the
            // slot is reported and skipped.
            if (spMan == null)
            {
                TopMostMessageBox.Show(tr("No block manager found."), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (m_devicesToInit.Count > 0)
                {
                    m_devicesToInit.Remove(index);
                    if (m_devicesToInit.Count > 0)
                    {
                        this.InitRecording((int)m_devicesToInit[0]);
                    }
                }
                return;
            }

            // The device is changed without asking when it has no span entries, or a single one
            // whose storage IP is the transcoder's own. Any other layout asks for confirmation
            // first.
            if (spMan.Size == 0 || (spMan.Size == 1 && NetUtil.GetIpAddressString(spMan.SpanManagers[0].StorageIPaddress) == m_transcoder.URL.IpAddress))
            {
                goOn = true;
            }
            else
            {
                // The question shows the slot index.
                DialogResult res = TopMostMessageBox.Show(tr("There is already a recording configured on the following device:") + "\r\n" + index + "\r\n" + tr("Do you really want to change this configuration?"), tr("Information"), MessageBoxButtons.YesNo, MessageBoxIcon.Information);

                goOn = res == DialogResult.Yes;
            }

            // Ask if a device is selected to be init
            if (m_isFirstToInit && m_devicesToInit.Count > 0 && goOn || m_devicesToInit.Count == 0 && goOn)
            {
                // Reached when the user agreed and this is either the first slot of an "Initialize
                // All" run or a single init with an empty queue (&& binds tighter than ||). A
                // dialog already on screen is not shown again.
                if (m_dialog.Visible) return;//not to show window again...
                // OK clears the first-device flag, so later queued slots reuse the same dialog
                // choices, and starts the chain with the NTP server write.
                if (DialogResult.OK == m_dialog.ShowDialog())
                {
                    m_isFirstToInit = false;
                    IDevice dev = m_IDeviceArray[index];
                    this.SyncTimeOnRemoteDevice(dev);
                }
                else
                {
                    m_isFirstToInit = false;
                    // Cancel abandons the whole run by emptying the queue.
                    m_devicesToInit.Clear();
                }
            }
            else
            {
                // Later slots of a run skip the dialog and start the chain with the earlier
                // choices.
                if (goOn && !m_isFirstToInit && m_devicesToInit.Count > 0)
                {
                    IDevice dev = m_IDeviceArray[index];
                    this.SyncTimeOnRemoteDevice(dev);
                }
                else if (!goOn && m_devicesToInit.Count > 0)
                {
                    // A declined slot leaves the queue, and the next head is tried.
                    m_devicesToInit.Remove(index);
                    if (m_devicesToInit.Count > 0)
                    {
                        this.InitRecording((int)m_devicesToInit[0]);
                    }
                }
            }
        }

        /// <summary>
        /// A setting that was not requested counts as committed, so with nothing requested this is
        /// true at once.
        /// </summary>
        private bool CheckIfAllSettingCommited()
        {
            if (m_recordProfilesToSet && !m_recordProfilesToSetDone) return false;
            if (m_recordSheduleToSet && !m_recordSheduleToSetDone) return false;
            if (m_recordViprocModeToSet && !m_recordViprocModeToSetDone) return false;
            return true;
        }

        // NTP server, Timezonoffset and DndDateTime
        private void SyncTimeOnRemoteDevice(IDevice dev)
        {
            if (dev == null)
            {
                return;
            }


            // The chain's slot is set here from the device, taking the first slot that holds it.
            m_currenttlyConfiguredDevice = GetIndexOfDevice(dev);
            // First step of the chain; ValueWritten runs the later steps as each write is
            // confirmed.
            this.SetNTPserverForDevice(dev, m_transcoder.URL.IpAddress);
        }

        private void InitProfilesAndShedule(IDevice dev)
        {
            int index = GetIndexOfDevice(dev);

            // Flags are taken fresh from the dialog for every device, and all Done flags are
            // cleared so confirmations from an earlier chain do not count.
            this.m_recordSheduleToSet = m_dialog.FormData.OverrideRecordingScheduler ? true : false;
            this.m_recordSheduleToSetDone = false;
            this.m_recordProfilesToSet = m_dialog.FormData.OverrideRecordingProfile ? true : false;
            this.m_recordProfilesToSetDone = false;
            this.m_recordViprocModeToSet = m_dialog.FormData.OverrideMotionDetector ? true : false;
            this.m_recordViprocModeToSetDone = false;

            // With nothing to override, the chain goes straight to storage preparation.
            if (CheckIfAllSettingCommited())
            {
                PrepareRecording(m_currenttlyConfiguredDevice);
                return;
            }

            // Record checked configs
            if (m_dialog.FormData.OverrideRecordingScheduler)
            {
                this.SetRecordShedule(dev, 1);
            }

            if (m_dialog.FormData.OverrideRecordingProfile)
            {
                // Profiles are read first; SetValue edits them and writes them back.
                this.GetHdRecordProfilesDevice(dev);
            }

            if (m_dialog.FormData.OverrideMotionDetector)
            {
                // Starts the video-processing branch followed in ValueWritten.
                this.SetViprocModeForDevice(dev);
            }
        }

        // StorageList handlers
        private void OnAvailableStorageReadDone(StorageList sender, bool success, StorageList.StorageDescriptor.StorageType[] storage)
        {
            // Unsubscribes first, so a later read on this list does not re-enter the chain.
            sender.AvailableStorageReadDone -= OnAvailableStorageReadDone;
            byte localTargetIdx = 0;
            byte localLun = 0;
            byte remoteTargetIdx = 0;
            byte remoteLun = 0;
            bool localExist = false;
            bool remoteExist = false;

            // A failed read or a missing list ends the chain with a message.
            if (success && sender.Storage != null)
            {
                foreach (StorageList.StorageDescriptor sd in sender.Storage)
                {
                    // Local storage is a CF entry exported over iSCSI on the list device's own IP;
                    // remote storage is any iSCSI-exported entry on another IP. When several
                    // entries match, the last one wins.
                    if (sd.type == StorageList.StorageDescriptor.StorageType.CF &&
                        sd.export == StorageList.StorageDescriptor.iSCSIExport.iSCSI_ENABLED &&
                        sd.IpAddress == sender.Device.URL.IpAddress)
                    {
                        localExist = true;
                        localLun = sd.lun;
                        localTargetIdx = sd.targetIdx;
                    }
                    if (sd.export == StorageList.StorageDescriptor.iSCSIExport.iSCSI_ENABLED &&
                        sd.IpAddress != sender.Device.URL.IpAddress)
                    {
                        remoteExist = true;
                        remoteTargetIdx = sd.targetIdx;
                        remoteLun = sd.lun;
                    }
                }
            }
            else
            {
                TopMostMessageBox.Show(tr("No transcoder-managed recording possible. Check the local storage configuration."), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The command defaults to local storage, and when both kinds exist the local one is
            // kept.
            byte[] cmd = new byte[7];
            cmd[0] = 0x00; // window 0 (single mode)
            // Slot 0 becomes 1 and slot 3 becomes 4, matching the 1-based keys of the remote
            // device collection.
            cmd[1] = (byte)((byte)m_currenttlyConfiguredDevice + 0x01); // display row1: source 1	,display row 2: source 2 
            cmd[2] = 0x00; // virtual matrix control disable
            cmd[3] = 0x01; // source 1
            cmd[4] = 0x00; // default storage is available
            cmd[5] = 0x01; // usage
            cmd[6] = localLun; // LUN

            // With only remote storage, the user must agree before it is used, and declining ends
            // the chain.
            if (!localExist && remoteExist)
            {
                DialogResult res = TopMostMessageBox.Show(tr("No local storage configured. Remote storage is available. Do you want to use the remote storage?"), tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                if (res == DialogResult.Yes)
                {
                    cmd[4] = 0x01; // default storage is remote one
                    cmd[6] = remoteTargetIdx;
                }
                else
                {
                    return;
                }
            }

            // With no storage at all, the chain ends here.
            if (!localExist && !remoteExist)
            {
                DialogResult res = TopMostMessageBox.Show(tr("No transcoder-managed recording possible. Check the remote storage configuration."), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Warning);

                return;
            }

            // Write to device
            m_transcoder.WriteDeviceValue(
                OpStorageConfirmConfiguration,
                (ushort)1,
                cmd,
                m_parent.GetValueOptions(this.OnValueResponse, null));
        }

        // On storage list readed
        private void OnManagedStorageReadDone(
               StorageList sender,
               bool success,
               StorageList.StorageDescriptor[] storage)
        {
            // On success the handlers are swapped before the available-storage read, so the next
            // callback is OnAvailableStorageReadDone.
            if (success == true)
            {
                // Read available storages
                sender.AvailableStorageReadDone += OnAvailableStorageReadDone;
                sender.ManagedStorageReadDone -= OnManagedStorageReadDone;
                sender.ReadAvailableStorageList();
            }
            else
            {
                TopMostMessageBox.Show(tr("Could not read transcoder-managed storage."), tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion

        #region Public properies

        // Reset
        public void Reset()
        {
            // Load counters are left untouched here. Only the transcoder, device arrays, span
            // managers, status array and field text are cleared.
            m_inited = false;
            // Drops the transcoder and every slot by allocating new arrays; the status icons and
            // the dialog are kept.
            m_transcoder = null;
            m_remoteDeviceArray = new ConfAddRemoteDevice[4];
            m_IDeviceArray = new IDevice[4];

            statusArray = new StorageRecordingStatus.Status[4];
            m_spanManagersforDeviceList = new SpanManagerParser[4];

            for (int i = 0; i < 4; i++)
            {
                // Clearing is skipped during a freeze, through the guard in
                // ClearAllCtrlsForDevice.
                ClearAllCtrlsForDevice(i, "");
            }
        }

        // Freeze/unfreeze
        public void Freeze(bool on)
        {
            // Freezing stops every status icon and detaches the timer handler. Unfreezing restarts
            // the icons and attaches the handler again.
            if (on)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (m_recordingIcons[i] != null)
                    {
                        m_recordingIcons[i].Stop();
                    }
                }
                m_refreshTimer.Elapsed -= this.OnRefreshTimeEvent;
            }
            else
            {
                for (int i = 0; i < 4; i++)
                {
                    if (m_recordingIcons[i] != null)
                    {
                        m_recordingIcons[i].Start();
                    }
                }
                m_refreshTimer.Elapsed += this.OnRefreshTimeEvent;
            }
        }

        // Refresh all values
        public void RefreshValues()
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze)
            {
                return;
            }

            // Each slot with a device gets the same two reads as in LoadValues, and replies update
            // the column through SetValue.
            for (int i = 0; i < m_IDeviceArray.Length; i++)
            {
                if (m_IDeviceArray[i] != null)
                {
                    IDevice dev = m_IDeviceArray[i];
                    this.ReadSpanManager(dev, 1);
                    this.ReadRecordingStatus(dev);
                }
            }
        }

        // Load all values...
        public void LoadValues()
        {
            // Starts the initial load. The parent is notified at once when there is nothing to
            // read; otherwise CheckLoadStatus notifies it after the last reply.
            if (m_parent == null || m_parent.State == ControlState.Freeze)
            {
                return;
            }

            //Get transcoder...
            // device may be null if there is only one device in resource tree and panel is to be initialized
            if (m_parent.Info.IDynParentControl.IResourceView.Targets.Devices == null)
            {
                // With no target devices the grid stays empty, and the parent is told the load is
                // done.
                m_parent.SendEventValueReceived();
                return;
            }
            // The first target device is taken as the transcoder whose remote devices fill the
            // slots.
            m_transcoder = m_parent.Info.IDynParentControl.IResourceView.Targets.Devices.First();

            // Get remote devices for the transcoder...
            if (m_transcoder.IsTranscoder == false || m_transcoder.ConfAddRemoteDeviceCollection == null || m_transcoder.ConfAddRemoteDeviceCollection.Items.Count == 0)
            {
                // A device that is not a transcoder, or has no remote entries, leaves the grid
                // empty.
                m_parent.SendEventValueReceived();
                return;
            }
            bool anyRead = false;
            foreach (KeyValuePair<ushort, ConfAddRemoteDevice> ah in m_transcoder.ConfAddRemoteDeviceCollection.Items)
            {
                //remote dev at index 0 has com port 1 and cgi mdIndex 1, so we need -1 to adres right buttons...
                int i = ah.Key - 1;

                // Entries without a URL, or without a known device, leave their slot empty and add
                // no expected replies.
                if (ah.Value.URL.Length > 0)
                {
                    IDevice dev = GetDevice(ah.Value.URL, ah.Value.HttpForwarderPort, ah.Value.MAC);
                    if (dev != null)
                    {
                        // Create list of only one device
                        ArrayList list = new ArrayList();
                        list.Add(dev);

                        // Start checking device recording status
                        m_recordingIcons[i].Logic.Initiate(
                            list,
                            true,//statusCheck
                            true,//bitRateCheck & Resolution Check
                            true);//recordingCoun

                        // Store device data
                        m_remoteDeviceArray[i] = ah.Value;
                        // From here on the slot is live: refreshes, button clicks and the init
                        // chain all look the device up in m_IDeviceArray.
                        m_IDeviceArray[i] = dev;

                        // Init lodaed and error values
                        m_loadedValues[i] = 0;
                        m_loadErrors[i] = 0;
                        // Two expected replies, matching the span-manager and status reads issued
                        // just below; change both together.
                        m_toLoadValues[i] = 2;
                        anyRead = true;

                        this.ReadSpanManager(dev, 1);
                        this.ReadRecordingStatus(dev);
                    }
                }
            }
            // When no entry resolved to a device, no reply will come, so the parent is notified
            // here.
            if (!anyRead)
            {
                m_parent.SendEventValueReceived();
            }
        }
        #endregion
    }

}
