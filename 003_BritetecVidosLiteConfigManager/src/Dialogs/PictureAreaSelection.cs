/*
 * Shows a live camera snapshot beneath a grid area editor and lets the user read, edit and write
 * back areas on a device through BiCom values. In VMD mode it handles up to four areas, each with
 * a state and a sensitivity; in BLC mode it handles one area plus a level. The constructor picks
 * the mode from a string and sets XF from the device type. It then starts two timers: a one-shot
 * reload timer that calls LoadSettings, and a one-second image timer that keeps fetching snapshots
 * into the editor. Every read reply comes back through OnBiComValueChanged into BiComValueChanged,
 * which fills m_area, counts replies per group and enables Set once all expected groups are in.
 * Set asks for confirmation, writes the values back through SaveSettings and closes the form.
 */
using System;
using System.Windows.Forms;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;


namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// Form whose handlers all share m_area as the model between device replies, the grid editor
    /// and the combo and slider controls.
    /// </summary>
    public class PictureAreaSelection : Form
    {
        #region Translation

        /// <summary>
        /// Looks up a UI string under the fixed context name "PictureAreaSelection".
        /// </summary>
        string tr(string text)
        {
            return Translator.Translate("PictureAreaSelection", text);
        }

        #endregion

        #region Globals

        /// <summary>
        /// Set from the constructor's mode string. Unknown remains for any string other than "VMD"
        /// or "BLC". In that case loading and saving fall through to their BLC paths, and
        /// BiComValueChanged never enables Set.
        /// </summary>
        public enum Mode
        {
            Unknown,
            VMD,
            BLC
        }

        private Mode m_mode;
        private IDevice m_device;
        /// <summary>
        /// True while the constructor runs and while received values are pushed into the controls.
        /// The state combo and sensitivity slider handlers check it, so they skip writing back into
        /// m_area for changes the code itself makes.
        /// </summary>
        private bool m_init = true;
        private WebImageLoader m_imageLoader;
        private System.Windows.Forms.Timer m_imageTimer;
        private System.Windows.Forms.Timer m_reloadTimer;
        /// <summary>
        /// Four areas, all created up front. XF devices in VMD mode use every slot, while non-XF
        /// VMD and BLC only read and write slot 0.
        /// </summary>
        private MotionArea[] m_area;
        /// <summary>
        /// Set in the constructor: true only for the six device types listed there, false for any
        /// other type, and left false when there is no device or no BiCom properties. It decides
        /// whether four areas with state combos are handled or a single area.
        /// </summary>
        private bool XF;
        /// <summary>
        /// Counts completed reply groups in the current load cycle. Set is enabled when it reaches
        /// 3 (XF VMD) or 2 (non-XF VMD, or BLC), after which it is parked at -1.
        /// </summary>
        private int m_received;
        /// <summary>
        /// Per-group reply counters, reset to 0 by LoadSettings. Each is parked at -1 once its
        /// group is complete, so the group adds to m_received only once.
        /// </summary>
        private int m_receivedPositions;
        private int m_receivedActive;
        private int m_receivedSensitivity;

        #endregion

        #region Constructor

        public PictureAreaSelection( IDevice device, string mode )
        {
            // The controls must exist before the translated texts and positions below are applied
            // to them.
            InitializeComponent();

            // Translation

            m_groupBoxPicture.Text = tr("Received video");
            m_groupBoxSetupVMD.Text = tr("Setup");
            m_labelAreaSelection.Text = tr("Area selection");
            label1.Text = tr("Area state");
            m_labelSensitivity.Text = tr("Sensitivity");
            m_buttonReset.Text = tr("Reset");
            m_groupBoxSetupBLC.Text = tr("Setup");
            m_labelBLCLevel.Text = tr("BLC level");
            m_buttonSet.Text = tr("Set");
            m_buttonCancel.Text = tr("Cancel");

            IxdalinDialog.SetStartPosition(this);

            // create and add an area selection control to the form
            m_gridBoxEditor = new Controls.GridBoxEditor();
            // The grid editor is created here rather than in the designer code, and placed inside
            // the picture group box at (8, 16).
            m_gridBoxEditor.Left = 8;
            m_gridBoxEditor.Top = 16;
            m_groupBoxPicture.Controls.Add(m_gridBoxEditor);

            m_device = device;
            // Without a device nothing can be read or written, so Set and Reset are disabled. The
            // timers still start, but LoadSettings and the image tick then do nothing beyond
            // keeping Set disabled.
            if (m_device == null)
            {
                m_buttonSet.Enabled = false;
                m_buttonReset.Enabled = false;
            }

            // Closing stops the image polling before the form goes away.
            Closing += new System.ComponentModel.CancelEventHandler(this_Closing);

            Icon = IconManager.CmIcon;
            BackColor = LayoutManagement.ColorScheme.DialogBackgroundColor;

            // Only the DM3 and DM3_5 types get XF. The DM2 and DM4 types that LoadSettingsVmd also
            // handles stay on the single-area path.
            if (m_device != null && m_device.Capabilities.TryGetBiCom(out BiComDeviceProperties biComDeviceProperties))
            {
                switch (biComDeviceProperties.Type)
                {
                    case BiComDeviceType.AR633DM3:
                    case BiComDeviceType.AR633DM3_5:
                    case BiComDeviceType.ARHD3400DM3:
                    case BiComDeviceType.ARHD3400DM3_5:
                    case BiComDeviceType.FLEXIDOMEHDDM3:
                    case BiComDeviceType.FLEXIDOMEHDDM3_5:
                        XF = true;
                        break;

                    default:
                        XF = false;
                        break;
                }
            }

            m_area = new MotionArea[4];
            for (int i = 0; i < 4; i++)
            {
                m_area[i] = new MotionArea();
            }

            // The comparison is exact and case-sensitive, so any other spelling leaves m_mode at
            // Unknown.
            if (mode == "VMD")
            {
                m_mode = Mode.VMD;

                Text = tr("VMD Area Selection");

                // XF devices choose from four areas. Setting index 0 here already fires
                // m_comboBoxAreaSelection_SelectedIndexChanged while m_init is still true.
                if (XF)
                {
                    m_comboBoxAreaSelection.Items.Add("1");
                    m_comboBoxAreaSelection.Items.Add("2");
                    m_comboBoxAreaSelection.Items.Add("3");
                    m_comboBoxAreaSelection.Items.Add("4");
                    m_comboBoxAreaSelection.SelectedIndex = 0;

                    // The state combo index doubles as the Active value: entry 0 is Off, entry 1
                    // is On.
                    m_comboBoxAreaState.Items.Add(tr("Off"));
                    m_comboBoxAreaState.Items.Add(tr("On"));
                }
                else
                {
                    // Non-XF devices expose one area, so the area choice and the on/off state are
                    // locked.
                    m_comboBoxAreaSelection.Enabled = false;
                    m_comboBoxAreaState.Enabled = false;
                }
            }
            else if (mode == "BLC")
            {
                m_mode = Mode.BLC;

                Text = tr("BLC Area Selection");

                // The VMD group is hidden. The BLC group, which the designer code places at x =
                // 408 outside the 386-wide client area, is moved into view, and the form is
                // shortened to 464.
                m_groupBoxSetupVMD.Visible = false;
                m_groupBoxSetupBLC.Left = 8;
                Height = 464;
            }

            // setup receive timer
            m_reloadTimer = new System.Windows.Forms.Timer();
            // Used as a one-shot: its tick stops the timer before loading, so the first read
            // starts about 500 ms after the form starts processing messages.
            m_reloadTimer.Interval = 500;
            m_reloadTimer.Tick += new EventHandler(ReloadTimerEventProcessor);

            // for camera image update
            m_imageLoader = new WebImageLoader(this);
            // Snapshots are delivered to OnImageReceived.
            m_imageLoader.imageReceived = OnImageReceived;

            m_imageTimer = new System.Windows.Forms.Timer();
            // Requests a new snapshot every second for as long as the timer runs.
            m_imageTimer.Interval = 1000;
            m_imageTimer.Tick += new EventHandler(ImageTimerEventProcessor);

            // Placeholder image shown until the first snapshot replaces it.
            m_gridBoxEditor.Image = VdnAppearance.Appearance.GetImage("Ixdalin_logo_352x288.png");

            m_reloadTimer.Start();

            m_imageTimer.Start();

            // From here on, control changes made by the user are written into m_area.
            m_init = false;
        }

        #endregion

        #region Controls

        private Controls.GridBoxEditor m_gridBoxEditor;
        private System.Windows.Forms.GroupBox m_groupBoxPicture;
        private System.Windows.Forms.Label m_labelAreaSelection;
        private System.Windows.Forms.ComboBox m_comboBoxAreaSelection;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox m_comboBoxAreaState;
        private System.Windows.Forms.GroupBox m_groupBoxSetupVMD;
        private System.Windows.Forms.Label m_labelSensitivity;
        private System.Windows.Forms.TrackBar m_trackBarSensitivity;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonReset;
        private System.Windows.Forms.GroupBox m_groupBoxSetupBLC;
        private System.Windows.Forms.Label m_labelBLCLevel;
        private System.Windows.Forms.TrackBar m_trackBarBlcLevel;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonCancel;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonSet;
        private System.Windows.Forms.Label m_labelBlcLevelVal;
        private System.Windows.Forms.Label m_labelSensitivityVal;

        /// <summary>
        /// Required designer variable
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PictureAreaSelection));
            this.m_groupBoxPicture = new System.Windows.Forms.GroupBox();
            this.m_groupBoxSetupVMD = new System.Windows.Forms.GroupBox();
            this.m_labelSensitivityVal = new System.Windows.Forms.Label();
            this.m_buttonReset = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_trackBarSensitivity = new System.Windows.Forms.TrackBar();
            this.m_labelSensitivity = new System.Windows.Forms.Label();
            this.m_comboBoxAreaState = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.m_comboBoxAreaSelection = new System.Windows.Forms.ComboBox();
            this.m_labelAreaSelection = new System.Windows.Forms.Label();
            this.m_groupBoxSetupBLC = new System.Windows.Forms.GroupBox();
            this.m_labelBlcLevelVal = new System.Windows.Forms.Label();
            this.m_trackBarBlcLevel = new System.Windows.Forms.TrackBar();
            this.m_labelBLCLevel = new System.Windows.Forms.Label();
            this.m_buttonCancel = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_buttonSet = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_groupBoxSetupVMD.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_trackBarSensitivity)).BeginInit();
            this.m_groupBoxSetupBLC.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_trackBarBlcLevel)).BeginInit();
            this.SuspendLayout();
            // 
            // m_groupBoxPicture
            // 
            this.m_groupBoxPicture.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_groupBoxPicture.Location = new System.Drawing.Point(8, 8);
            this.m_groupBoxPicture.Name = "m_groupBoxPicture";
            this.m_groupBoxPicture.Size = new System.Drawing.Size(368, 312);
            this.m_groupBoxPicture.TabIndex = 1;
            this.m_groupBoxPicture.TabStop = false;
            this.m_groupBoxPicture.Text = "Received video";
            // 
            // m_groupBoxSetupVMD
            // 
            this.m_groupBoxSetupVMD.Controls.Add(this.m_labelSensitivityVal);
            this.m_groupBoxSetupVMD.Controls.Add(this.m_buttonReset);
            this.m_groupBoxSetupVMD.Controls.Add(this.m_trackBarSensitivity);
            this.m_groupBoxSetupVMD.Controls.Add(this.m_labelSensitivity);
            this.m_groupBoxSetupVMD.Controls.Add(this.m_comboBoxAreaState);
            this.m_groupBoxSetupVMD.Controls.Add(this.label1);
            this.m_groupBoxSetupVMD.Controls.Add(this.m_comboBoxAreaSelection);
            this.m_groupBoxSetupVMD.Controls.Add(this.m_labelAreaSelection);
            this.m_groupBoxSetupVMD.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_groupBoxSetupVMD.Location = new System.Drawing.Point(8, 328);
            this.m_groupBoxSetupVMD.Name = "m_groupBoxSetupVMD";
            this.m_groupBoxSetupVMD.Size = new System.Drawing.Size(368, 168);
            this.m_groupBoxSetupVMD.TabIndex = 2;
            this.m_groupBoxSetupVMD.TabStop = false;
            this.m_groupBoxSetupVMD.Text = "Setup";
            // 
            // m_labelSensitivityVal
            // 
            this.m_labelSensitivityVal.Location = new System.Drawing.Point(248, 88);
            this.m_labelSensitivityVal.Name = "m_labelSensitivityVal";
            this.m_labelSensitivityVal.Size = new System.Drawing.Size(64, 23);
            this.m_labelSensitivityVal.TabIndex = 7;
            // 
            // m_buttonReset
            // 
            this.m_buttonReset.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_buttonReset.Location = new System.Drawing.Point(120, 136);
            this.m_buttonReset.Name = "m_buttonReset";
            this.m_buttonReset.Size = new System.Drawing.Size(75, 23);
            this.m_buttonReset.TabIndex = 6;
            this.m_buttonReset.Text = "Reset";
            this.m_buttonReset.Click += new System.EventHandler(this.m_buttonReset_Click);
            // 
            // m_trackBarSensitivity
            // 
            this.m_trackBarSensitivity.Location = new System.Drawing.Point(120, 80);
            this.m_trackBarSensitivity.Maximum = 127;
            this.m_trackBarSensitivity.Minimum = 1;
            this.m_trackBarSensitivity.Name = "m_trackBarSensitivity";
            this.m_trackBarSensitivity.Size = new System.Drawing.Size(120, 45);
            this.m_trackBarSensitivity.TabIndex = 5;
            this.m_trackBarSensitivity.TickFrequency = 10;
            this.m_trackBarSensitivity.Value = 1;
            this.m_trackBarSensitivity.ValueChanged += new System.EventHandler(this.m_trackBarSensitivity_ValueChanged);
            // 
            // m_labelSensitivity
            // 
            this.m_labelSensitivity.AutoSize = true;
            this.m_labelSensitivity.Location = new System.Drawing.Point(8, 88);
            this.m_labelSensitivity.MaximumSize = new System.Drawing.Size(100, 0);
            this.m_labelSensitivity.Name = "m_labelSensitivity";
            this.m_labelSensitivity.Size = new System.Drawing.Size(54, 13);
            this.m_labelSensitivity.TabIndex = 4;
            this.m_labelSensitivity.Text = "Sensitivity";
            // 
            // m_comboBoxAreaState
            // 
            this.m_comboBoxAreaState.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboBoxAreaState.Location = new System.Drawing.Point(120, 56);
            this.m_comboBoxAreaState.Name = "m_comboBoxAreaState";
            this.m_comboBoxAreaState.Size = new System.Drawing.Size(121, 21);
            this.m_comboBoxAreaState.TabIndex = 3;
            this.m_comboBoxAreaState.SelectedIndexChanged += new System.EventHandler(this.m_comboBoxAreaState_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 56);
            this.label1.MaximumSize = new System.Drawing.Size(100, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(55, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Area state";
            // 
            // m_comboBoxAreaSelection
            // 
            this.m_comboBoxAreaSelection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboBoxAreaSelection.Location = new System.Drawing.Point(120, 24);
            this.m_comboBoxAreaSelection.Name = "m_comboBoxAreaSelection";
            this.m_comboBoxAreaSelection.Size = new System.Drawing.Size(121, 21);
            this.m_comboBoxAreaSelection.TabIndex = 1;
            this.m_comboBoxAreaSelection.SelectedIndexChanged += new System.EventHandler(this.m_comboBoxAreaSelection_SelectedIndexChanged);
            // 
            // m_labelAreaSelection
            // 
            this.m_labelAreaSelection.AutoSize = true;
            this.m_labelAreaSelection.Location = new System.Drawing.Point(8, 24);
            this.m_labelAreaSelection.MaximumSize = new System.Drawing.Size(100, 0);
            this.m_labelAreaSelection.Name = "m_labelAreaSelection";
            this.m_labelAreaSelection.Size = new System.Drawing.Size(74, 13);
            this.m_labelAreaSelection.TabIndex = 0;
            this.m_labelAreaSelection.Text = "Area selection";
            // 
            // m_groupBoxSetupBLC
            // 
            this.m_groupBoxSetupBLC.Controls.Add(this.m_labelBlcLevelVal);
            this.m_groupBoxSetupBLC.Controls.Add(this.m_trackBarBlcLevel);
            this.m_groupBoxSetupBLC.Controls.Add(this.m_labelBLCLevel);
            this.m_groupBoxSetupBLC.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_groupBoxSetupBLC.Location = new System.Drawing.Point(408, 328);
            this.m_groupBoxSetupBLC.Name = "m_groupBoxSetupBLC";
            this.m_groupBoxSetupBLC.Size = new System.Drawing.Size(368, 64);
            this.m_groupBoxSetupBLC.TabIndex = 3;
            this.m_groupBoxSetupBLC.TabStop = false;
            this.m_groupBoxSetupBLC.Text = "Setup";
            // 
            // m_labelBlcLevelVal
            // 
            this.m_labelBlcLevelVal.Location = new System.Drawing.Point(248, 24);
            this.m_labelBlcLevelVal.Name = "m_labelBlcLevelVal";
            this.m_labelBlcLevelVal.Size = new System.Drawing.Size(48, 23);
            this.m_labelBlcLevelVal.TabIndex = 2;
            // 
            // m_trackBarBlcLevel
            // 
            this.m_trackBarBlcLevel.Location = new System.Drawing.Point(120, 16);
            this.m_trackBarBlcLevel.Maximum = 15;
            this.m_trackBarBlcLevel.Minimum = -15;
            this.m_trackBarBlcLevel.Name = "m_trackBarBlcLevel";
            this.m_trackBarBlcLevel.Size = new System.Drawing.Size(120, 45);
            this.m_trackBarBlcLevel.TabIndex = 1;
            this.m_trackBarBlcLevel.TickFrequency = 5;
            this.m_trackBarBlcLevel.ValueChanged += new System.EventHandler(this.m_trackBarBlcLevel_ValueChanged);
            // 
            // m_labelBLCLevel
            // 
            this.m_labelBLCLevel.Location = new System.Drawing.Point(8, 24);
            this.m_labelBLCLevel.Name = "m_labelBLCLevel";
            this.m_labelBLCLevel.Size = new System.Drawing.Size(100, 23);
            this.m_labelBLCLevel.TabIndex = 0;
            this.m_labelBLCLevel.Text = "BLC level";
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_buttonCancel.Location = new System.Drawing.Point(296, 506);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.m_buttonCancel.TabIndex = 4;
            this.m_buttonCancel.Text = "Cancel";
            this.m_buttonCancel.Click += new System.EventHandler(this.m_buttonCancel_Click);
            // 
            // m_buttonSet
            // 
            this.m_buttonSet.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_buttonSet.Enabled = false;
            this.m_buttonSet.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_buttonSet.Location = new System.Drawing.Point(216, 506);
            this.m_buttonSet.Name = "m_buttonSet";
            this.m_buttonSet.Size = new System.Drawing.Size(75, 23);
            this.m_buttonSet.TabIndex = 5;
            this.m_buttonSet.Text = "Set";
            this.m_buttonSet.Click += new System.EventHandler(this.m_buttonSet_Click);
            // 
            // PictureAreaSelection
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(386, 536);
            this.Controls.Add(this.m_buttonSet);
            this.Controls.Add(this.m_buttonCancel);
            this.Controls.Add(this.m_groupBoxSetupBLC);
            this.Controls.Add(this.m_groupBoxSetupVMD);
            this.Controls.Add(this.m_groupBoxPicture);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PictureAreaSelection";
            this.Text = "Area Selection";
            this.m_groupBoxSetupVMD.ResumeLayout(false);
            this.m_groupBoxSetupVMD.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_trackBarSensitivity)).EndInit();
            this.m_groupBoxSetupBLC.ResumeLayout(false);
            this.m_groupBoxSetupBLC.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_trackBarBlcLevel)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion // Designer generated code

        #endregion // Controls

        #region Code

        /// <summary>
        /// Starts a load cycle. Set stays disabled and all counters restart from 0 until
        /// BiComValueChanged has seen a full set of replies for the current mode. The reload timer
        /// calls it after construction and again after Reset.
        /// </summary>
        private void LoadSettings()
        {
            m_buttonSet.Enabled = false;
            m_received = 0;
            m_receivedPositions = 0;
            m_receivedActive = 0;
            m_receivedSensitivity = 0;

            if(m_mode == Mode.VMD)
                LoadSettingsVmd();
            else
                LoadSettingsBlc();
        }

        private void LoadSettingsVmd()
        {
            // Returns without reading when there is no device or it has no BiCom properties, so
            // Set stays disabled.
            if (m_device == null || !m_device.Capabilities.TryGetBiCom(out BiComDeviceProperties biComDeviceProperties))
            {
                return;
            }
            // Both groups pass the same first five settings to the grid editor and differ only in
            // the last value (26 versus 24). Device types in neither list keep the editor's
            // current settings but are still read.
            switch (biComDeviceProperties.Type)
            {
                case BiComDeviceType.AR633DM3_5:
                case BiComDeviceType.AR633DM4_5:
                case BiComDeviceType.ARHD3400DM2_5:
                case BiComDeviceType.ARHD3400DM3_5:
                case BiComDeviceType.FLEXIDOMEHDDM2_5:
                case BiComDeviceType.FLEXIDOMEHDDM3_5:
                    m_gridBoxEditor.Logic.SetSettings(23, 13, 340, 273, 32, 26);
                    break;

                case BiComDeviceType.AR633DM3:
                case BiComDeviceType.AR633DM4:
                case BiComDeviceType.ARHD3400DM2:
                case BiComDeviceType.ARHD3400DM3:
                case BiComDeviceType.FLEXIDOMEHDDM2:
                case BiComDeviceType.FLEXIDOMEHDDM3:
                    m_gridBoxEditor.Logic.SetSettings(23, 13, 340, 273, 32, 24);
                    break;
            }

            // Each read's reply arrives through OnBiComValueChanged. Non-XF devices read only area
            // 0's X1, Y1, X2, Y2 and sensitivity, not its state. XF devices read all six values
            // for each of four areas, 24 reads in total.
            if (XF)
                m_device.ReadBiComValue("bicom:0008020101us", GetValueOptions());

            m_device.ReadBiComValue("bicom:0008020201us", GetValueOptions());
            m_device.ReadBiComValue("bicom:0008020301us", GetValueOptions());
            m_device.ReadBiComValue("bicom:0008020401us", GetValueOptions());
            m_device.ReadBiComValue("bicom:0008020501us", GetValueOptions());
            m_device.ReadBiComValue("bicom:0008020601us", GetValueOptions());

            if (XF)
            {
                m_device.ReadBiComValue("bicom:0008021101us", GetValueOptions());
                m_device.ReadBiComValue("bicom:0008021201us", GetValueOptions());
                m_device.ReadBiComValue("bicom:0008021301us", GetValueOptions());
                m_device.ReadBiComValue("bicom:0008021401us", GetValueOptions());
                m_device.ReadBiComValue("bicom:0008021501us", GetValueOptions());
                m_device.ReadBiComValue("bicom:0008021601us", GetValueOptions());

                m_device.ReadBiComValue("bicom:0008022101us", GetValueOptions());
                m_device.ReadBiComValue("bicom:0008022201us", GetValueOptions());
                m_device.ReadBiComValue("bicom:0008022301us", GetValueOptions());
                m_device.ReadBiComValue("bicom:0008022401us", GetValueOptions());
                m_device.ReadBiComValue("bicom:0008022501us", GetValueOptions());
                m_device.ReadBiComValue("bicom:0008022601us", GetValueOptions());

                m_device.ReadBiComValue("bicom:0008023101us", GetValueOptions());
                m_device.ReadBiComValue("bicom:0008023201us", GetValueOptions());
                m_device.ReadBiComValue("bicom:0008023301us", GetValueOptions());
                m_device.ReadBiComValue("bicom:0008023401us", GetValueOptions());
                m_device.ReadBiComValue("bicom:0008023501us", GetValueOptions());
                m_device.ReadBiComValue("bicom:0008023601us", GetValueOptions());
            }
        }

        /// <summary>
        /// Loads the single area and the level, with the same device checks as LoadSettingsVmd.
        /// </summary>
        private void LoadSettingsBlc()
        {
            if (m_device == null || !m_device.Capabilities.TryGetBiCom(out BiComDeviceProperties biComDeviceProperties))
            {
                return;
            }
            // Same split as in LoadSettingsVmd; here the groups differ only in the last value (13
            // versus 12).
            switch (biComDeviceProperties.Type)
            {
                case BiComDeviceType.AR633DM3_5:
                case BiComDeviceType.AR633DM4_5:
                case BiComDeviceType.ARHD3400DM2_5:
                case BiComDeviceType.ARHD3400DM3_5:
                case BiComDeviceType.FLEXIDOMEHDDM2_5:
                case BiComDeviceType.FLEXIDOMEHDDM3_5:
                    m_gridBoxEditor.Logic.SetSettings(20, 12, 340, 273, 16, 13);
                    break;

                case BiComDeviceType.AR633DM3:
                case BiComDeviceType.AR633DM4:
                case BiComDeviceType.ARHD3400DM2:
                case BiComDeviceType.ARHD3400DM3:
                case BiComDeviceType.FLEXIDOMEHDDM2:
                case BiComDeviceType.FLEXIDOMEHDDM3:
                    m_gridBoxEditor.Logic.SetSettings(20, 12, 340, 273, 16, 12);
                    break;
            }

            // The level is the one value read back with GetInt16; the other four are area 0's
            // corners.
            m_device.ReadBiComValue("bicom:0004015101ss", GetValueOptions());
            m_device.ReadBiComValue("bicom:0004015201us", GetValueOptions());
            m_device.ReadBiComValue("bicom:0004015301us", GetValueOptions());
            m_device.ReadBiComValue("bicom:0004015401us", GetValueOptions());
            m_device.ReadBiComValue("bicom:0004015501us", GetValueOptions());
        }

        /// <summary>
        /// Each call builds fresh options that route the reply, for reads and writes alike, to
        /// OnBiComValueChanged, with this form as the first argument.
        /// </summary>
        private ValueOptions GetValueOptions()
        {
            return new ValueOptions(this, OnBiComValueChanged, null);
        }

        /// <summary>
        /// Unknown mode saves through the BLC path, as LoadSettings also does.
        /// </summary>
        private void SaveSettings()
        {
            if (m_mode == Mode.VMD)
                SaveSettingsVmd();
            else
                SaveSettingsBlc();
        }

        /// <summary>
        /// Writes back the same ids LoadSettingsVmd reads, in the same order, taking the values
        /// from m_area. Non-XF devices write only area 0's corners and sensitivity.
        /// </summary>
        private void SaveSettingsVmd()
        {
            if (m_device == null)
            {
                return;
            }

            if (XF)
                m_device.WriteBiComValue("bicom:0008020101us", m_area[0].Active, GetValueOptions());

            m_device.WriteBiComValue("bicom:0008020201us", m_area[0].X1, GetValueOptions());
            m_device.WriteBiComValue("bicom:0008020301us", m_area[0].Y1, GetValueOptions());
            m_device.WriteBiComValue("bicom:0008020401us", m_area[0].X2, GetValueOptions());
            m_device.WriteBiComValue("bicom:0008020501us", m_area[0].Y2, GetValueOptions());
            m_device.WriteBiComValue("bicom:0008020601us", m_area[0].Sensitivity, GetValueOptions());

            if (XF)
            {
                m_device.WriteBiComValue("bicom:0008021101us", m_area[1].Active, GetValueOptions());
                m_device.WriteBiComValue("bicom:0008021201us", m_area[1].X1, GetValueOptions());
                m_device.WriteBiComValue("bicom:0008021301us", m_area[1].Y1, GetValueOptions());
                m_device.WriteBiComValue("bicom:0008021401us", m_area[1].X2, GetValueOptions());
                m_device.WriteBiComValue("bicom:0008021501us", m_area[1].Y2, GetValueOptions());
                m_device.WriteBiComValue("bicom:0008021601us", m_area[1].Sensitivity, GetValueOptions());

                m_device.WriteBiComValue("bicom:0008022101us", m_area[2].Active, GetValueOptions());
                m_device.WriteBiComValue("bicom:0008022201us", m_area[2].X1, GetValueOptions());
                m_device.WriteBiComValue("bicom:0008022301us", m_area[2].Y1, GetValueOptions());
                m_device.WriteBiComValue("bicom:0008022401us", m_area[2].X2, GetValueOptions());
                m_device.WriteBiComValue("bicom:0008022501us", m_area[2].Y2, GetValueOptions());
                m_device.WriteBiComValue("bicom:0008022601us", m_area[2].Sensitivity, GetValueOptions());

                m_device.WriteBiComValue("bicom:0008023101us", m_area[3].Active, GetValueOptions());
                m_device.WriteBiComValue("bicom:0008023201us", m_area[3].X1, GetValueOptions());
                m_device.WriteBiComValue("bicom:0008023301us", m_area[3].Y1, GetValueOptions());
                m_device.WriteBiComValue("bicom:0008023401us", m_area[3].X2, GetValueOptions());
                m_device.WriteBiComValue("bicom:0008023501us", m_area[3].Y2, GetValueOptions());
                m_device.WriteBiComValue("bicom:0008023601us", m_area[3].Sensitivity, GetValueOptions());
            }
        }

        private void SaveSettingsBlc()
        {
            if (m_device == null)
            {
                return;
            }

            // The level comes straight from the slider, within -15 to 15. The corners come from
            // area 0.
            m_device.WriteBiComValue("bicom:0004015101ss", m_trackBarBlcLevel.Value, GetValueOptions());
            m_device.WriteBiComValue("bicom:0004015201us", m_area[0].X1, GetValueOptions());
            m_device.WriteBiComValue("bicom:0004015301us", m_area[0].Y1, GetValueOptions());
            m_device.WriteBiComValue("bicom:0004015401us", m_area[0].X2, GetValueOptions());
            m_device.WriteBiComValue("bicom:0004015501us", m_area[0].Y2, GetValueOptions());
        }

        /// <summary>
        /// Shows the selected area's Active value in the state combo, for XF devices only. An index
        /// with no matching entry throws and is swallowed, leaving the combo as it was. This covers
        /// no area being chosen, and an Active value beyond the Off/On entries.
        /// </summary>
        void SetComboBoxAreaState()
        {
            if (!XF)
                return;

            try
            {
                m_comboBoxAreaState.SelectedIndex = m_area[m_comboBoxAreaSelection.SelectedIndex].Active;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Moves the slider to the chosen area's sensitivity, or to area 0's on non-XF devices. A
        /// value outside the slider's 1 to 127 range makes the setter throw; the exception is
        /// swallowed and the slider keeps its old value.
        /// </summary>
        void SetSliderSensitivity()
        {
            try
            {
                if (XF)
                    m_trackBarSensitivity.Value = m_area[m_comboBoxAreaSelection.SelectedIndex].Sensitivity;
                else
                    m_trackBarSensitivity.Value = m_area[0].Sensitivity;
            }
            catch
            {
            }
        }

        #endregion

        #region Event handler

        private void ImageTimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            // reload image only if device is valid
            if (m_device != null)
            {
                // Each tick asks the loader for one snapshot from the device, delivered through
                // imageReceived to OnImageReceived.
                m_imageLoader.LoadPicture(m_device.GetSnapshotURL(1, "M", true), m_device);
            }
        }

        private void ReloadTimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            // Stopped first so that each Start yields exactly one load, whether the constructor or
            // Reset started it.
            m_reloadTimer.Stop();
            LoadSettings();
        }

        void OnImageReceived(object sender, System.Drawing.Image image)
        {
            // Images that arrive while the form has no window handle are not shown.
            if (!IsHandleCreated)
            {
                return;
            }

            // The previous image is disposed before it is replaced, so each snapshot's resources
            // are released when the next one arrives.
            if (m_gridBoxEditor.Image != null)
            {
                m_gridBoxEditor.Image.Dispose();
            }
            m_gridBoxEditor.Image = image;
            m_gridBoxEditor.Refresh();
        }

        /// <summary>
        /// Errors go to a message box. Successful replies look up the device's current value by id
        /// instead of using the value argument, and are ignored when that lookup returns null.
        /// </summary>
        private void OnBiComValueChanged(string id, object value, ValueOptions vo)
        {
            if (vo.Error)
            {
                BiComRWErrorInvoke(id, value, vo);
            }
            else
            {
                BiComValue biComValue = vo.Device.GetBiComValue(id);
                if (biComValue != null)
                {
                    BiComValueChanged(biComValue);
                }
            }
        }

        /// <summary>
        /// Dispatches one reply by its id string into m_area or the level slider, then checks
        /// whether whole groups are complete. XF in VMD mode: 4 state replies raise m_received to
        /// 1, 16 corner replies (4 areas × 4) raise it to 2, and 4 sensitivity replies raise it to
        /// 3, which enables Set. Non-XF: 4 corners of area 0 plus 1 sensitivity give 2. BLC: 4
        /// corners plus the level give 2.
        /// </summary>
        public void BiComValueChanged(BiComValue biComValue)
        {
            if (biComValue.XmlCommandString == "bicom:0004015201us")
            {
                m_area[0].X1 = biComValue.GetUInt16();
                m_receivedPositions++;
            }
            else if (biComValue.XmlCommandString == "bicom:0004015301us")
            {
                m_area[0].Y1 = biComValue.GetUInt16();
                m_receivedPositions++;
            }
            else if (biComValue.XmlCommandString == "bicom:0004015401us")
            {
                m_area[0].X2 = biComValue.GetUInt16();
                m_receivedPositions++;
            }
            else if (biComValue.XmlCommandString == "bicom:0004015501us")
            {
                m_area[0].Y2 = biComValue.GetUInt16();
                m_receivedPositions++;
            }

            if (biComValue.XmlCommandString == "bicom:0008020101us")
            {
                m_area[0].Active = biComValue.GetUInt16();
                m_receivedActive++;
            }
            else if (biComValue.XmlCommandString == "bicom:0008020201us")
            {
                m_area[0].X1 = biComValue.GetUInt16();
                m_receivedPositions++;
            }
            else if (biComValue.XmlCommandString == "bicom:0008020301us")
            {
                m_area[0].Y1 = biComValue.GetUInt16();
                m_receivedPositions++;
            }
            else if (biComValue.XmlCommandString == "bicom:0008020401us")
            {
                m_area[0].X2 = biComValue.GetUInt16();
                m_receivedPositions++;
            }
            else if (biComValue.XmlCommandString == "bicom:0008020501us")
            {
                m_area[0].Y2 = biComValue.GetUInt16();
                m_receivedPositions++;
            }
            else if (biComValue.XmlCommandString == "bicom:0008020601us")
            {
                m_area[0].Sensitivity = biComValue.GetUInt16();
                m_receivedSensitivity++;
            }

            if (biComValue.XmlCommandString == "bicom:0008021101us")
            {
                m_area[1].Active = biComValue.GetUInt16();
                m_receivedActive++;
            }
            else if (biComValue.XmlCommandString == "bicom:0008021201us")
            {
                m_area[1].X1 = biComValue.GetUInt16();
                m_receivedPositions++;
            }
            else if (biComValue.XmlCommandString == "bicom:0008021301us")
            {
                m_area[1].Y1 = biComValue.GetUInt16();
                m_receivedPositions++;
            }
            else if (biComValue.XmlCommandString == "bicom:0008021401us")
            {
                m_area[1].X2 = biComValue.GetUInt16();
                m_receivedPositions++;
            }
            else if (biComValue.XmlCommandString == "bicom:0008021501us")
            {
                m_area[1].Y2 = biComValue.GetUInt16();
                m_receivedPositions++;
            }
            else if (biComValue.XmlCommandString == "bicom:0008021601us")
            {
                m_area[1].Sensitivity = biComValue.GetUInt16();
                m_receivedSensitivity++;
            }

            if (biComValue.XmlCommandString == "bicom:0008022101us")
            {
                m_area[2].Active = biComValue.GetUInt16();
                m_receivedActive++;
            }
            else if (biComValue.XmlCommandString == "bicom:0008022201us")
            {
                m_area[2].X1 = biComValue.GetUInt16();
                m_receivedPositions++;
            }
            else if (biComValue.XmlCommandString == "bicom:0008022301us")
            {
                m_area[2].Y1 = biComValue.GetUInt16();
                m_receivedPositions++;
            }
            else if (biComValue.XmlCommandString == "bicom:0008022401us")
            {
                m_area[2].X2 = biComValue.GetUInt16();
                m_receivedPositions++;
            }
            else if (biComValue.XmlCommandString == "bicom:0008022501us")
            {
                m_area[2].Y2 = biComValue.GetUInt16();
                m_receivedPositions++;
            }
            else if (biComValue.XmlCommandString == "bicom:0008022601us")
            {
                m_area[2].Sensitivity = biComValue.GetUInt16();
                m_receivedSensitivity++;
            }

            if (biComValue.XmlCommandString == "bicom:0008023101us")
            {
                m_area[3].Active = biComValue.GetUInt16();
                m_receivedActive++;
            }
            else if (biComValue.XmlCommandString == "bicom:0008023201us")
            {
                m_area[3].X1 = biComValue.GetUInt16();
                m_receivedPositions++;
            }
            else if (biComValue.XmlCommandString == "bicom:0008023301us")
            {
                m_area[3].Y1 = biComValue.GetUInt16();
                m_receivedPositions++;
            }
            else if (biComValue.XmlCommandString == "bicom:0008023401us")
            {
                m_area[3].X2 = biComValue.GetUInt16();
                m_receivedPositions++;
            }
            else if (biComValue.XmlCommandString == "bicom:0008023501us")
            {
                m_area[3].Y2 = biComValue.GetUInt16();
                m_receivedPositions++;
            }
            else if (biComValue.XmlCommandString == "bicom:0008023601us")
            {
                m_area[3].Sensitivity = biComValue.GetUInt16();
                m_receivedSensitivity++;
            }

            if (biComValue.XmlCommandString == "bicom:0004015101ss")
            {
                // Setting Value raises ValueChanged only if the value differs, so the label is
                // also set here for a received level equal to the current slider value.
                m_trackBarBlcLevel.Value = biComValue.GetInt16();
                m_labelBlcLevelVal.Text = m_trackBarBlcLevel.Value.ToString();
                m_received++;
            }

            // A group counts only once every expected reply for it has arrived. If any reply never
            // comes, Set stays disabled.
            if (m_mode == Mode.VMD)
            {
                if (XF && m_receivedActive == 4)
                {
                    // m_init is raised while the combo is updated, so the state handler does not
                    // store the displayed value back into m_area.
                    m_receivedActive = -1;
                    m_init = true;
                    SetComboBoxAreaState();
                    m_init = false;
                    m_received++;
                }

                if (XF && m_receivedPositions == 16)
                {
                    m_receivedPositions = -1;
                    // The editor is given m_area once all expected corners have been stored.
                    m_gridBoxEditor.Logic.Area = m_area;
                    m_received++;
                }
                else if (!XF && m_receivedPositions == 4)
                {
                    m_receivedPositions = -1;
                    m_gridBoxEditor.Logic.Area = m_area;
                    m_received++;
                }

                if (XF && m_receivedSensitivity == 4)
                {
                    m_receivedSensitivity = -1;
                    // Same guard as for the state combo, this time around the sensitivity slider
                    // handler.
                    m_init = true;
                    SetSliderSensitivity();
                    m_init = false;
                    m_received++;
                }
                else if (!XF && m_receivedSensitivity == 1)
                {
                    m_receivedSensitivity = -1;
                    m_init = true;
                    SetSliderSensitivity();
                    m_init = false;
                    m_received++;
                }
            }
            else if (m_mode == Mode.BLC)
            {
                // As in the VMD branch, this counter is reset to -1 so that later replies cannot
                // bump m_received again during the same load cycle.
                if (m_receivedPositions == 4)
                {
                    m_receivedPositions = -1;
                    m_gridBoxEditor.Logic.Area = m_area;
                    m_received++;
                }
            }

            if (m_mode == Mode.VMD && XF && m_received == 3)
            {
                // Parked at -1, so Set is enabled and the editor is redrawn once per load cycle.
                m_received = -1;
                m_buttonSet.Enabled = true;
                m_gridBoxEditor.Refresh();
            }
            else if (m_mode == Mode.VMD && !XF && m_received == 2)
            {
                m_received = -1;
                m_buttonSet.Enabled = true;
                m_gridBoxEditor.Refresh();
            }
            else if (m_mode == Mode.BLC && m_received == 2)
            {
                m_received = -1;
                m_buttonSet.Enabled = true;
                m_gridBoxEditor.Refresh();
            }
        }

        private void BiComRWErrorInvoke(string id, object val, ValueOptions vo)
        {
            // BeginInvoke needs a window handle, so without one the error is not shown.
            if (!IsHandleCreated)
            {
                return;
            }
            Action action = () =>
            {
                TopMostMessageBox.Show(tr("Bilinx R/W error!"), tr("Error"),
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
            };
            // The message box is queued onto the form's thread, so this method returns without
            // waiting for the user.
            BeginInvoke(action);
        }

        private void this_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stops the snapshot polling and detaches the callback, so images that arrive after
            // closing are not handed to this form.
            m_imageTimer.Stop();
            m_imageLoader.Stop();
            m_imageLoader.imageReceived = null;
        }

        private void m_buttonSet_Click(object sender, EventArgs e)
        {
            DialogResult result = TopMostMessageBox.Show(tr("The settings have been changed. For save the settings permanent at the device please press 'Yes'. To restore the previous settings press 'No'."),
                    tr("Information"),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Exclamation);
            // Yes writes every value back through SaveSettings; No closes without writing
            // anything.
            if (result == DialogResult.Yes)
            {
                SaveSettings();
            }
            Close();
        }

        private void m_buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void m_comboBoxAreaSelection_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Tells the editor which area is being edited, then refreshes the state combo and
            // slider for that area.
            m_gridBoxEditor.Logic.CurArea = m_comboBoxAreaSelection.SelectedIndex;
            SetComboBoxAreaState();
            SetSliderSensitivity();
        }

        private void m_comboBoxAreaState_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Skips changes made by the constructor and by BiComValueChanged, so only the user's
            // choices are stored.
            if (m_init)
            {
                return;
            }
            m_area[m_comboBoxAreaSelection.SelectedIndex].Active = (ushort)m_comboBoxAreaState.SelectedIndex;
        }

        private void m_buttonReset_Click(object sender, EventArgs e)
        {
            // Writes 1 to a device id, then restarts the reload timer with a 2 s delay.
            // LoadSettings then re-reads everything, and Set stays disabled until the new replies
            // are complete. The interval stays at 2000 for any later start.
            m_device.WriteBiComValue("bicom:0008020080us", 1, GetValueOptions());
            m_reloadTimer.Interval = 2000;
            m_reloadTimer.Start();
        }

        private void m_trackBarSensitivity_ValueChanged(object sender, EventArgs e)
        {
            // The label follows the slider even while m_init is set, so values pushed from replies
            // are shown as well.
            m_labelSensitivityVal.Text = m_trackBarSensitivity.Value.ToString();
            if (m_init)
            {
                return;
            }
            // On XF devices the slider edits the chosen area; otherwise it edits area 0.
            if (XF)
            {
                m_area[m_comboBoxAreaSelection.SelectedIndex].Sensitivity = (ushort)m_trackBarSensitivity.Value;
            }
            else
            {
                m_area[0].Sensitivity = (ushort)m_trackBarSensitivity.Value;
            }
        }

        private void m_trackBarBlcLevel_ValueChanged(object sender, EventArgs e)
        {
            // Only the label is kept in step here. SaveSettingsBlc reads the level from the slider
            // itself.
            m_labelBlcLevelVal.Text = m_trackBarBlcLevel.Value.ToString();
        }

        #endregion
    }
}
