/*
 * Edits four settings of one decoder output for one or more selected decoder devices over RCP+:
 * the monitor name, the video output standard, the window layout and the VGA screen width and
 * height. All selected devices share one set of fields. MpegDecoder is the layout-facing wrapper
 * and passes load, save, reset, write confirmations and errors to the MpegDecoderControl panel it
 * owns. LoadValues checks the device types, then LoadDeviceValues starts one forwarder task per
 * device, and the completion callback fills the fields through InitGUI and tells the parent
 * whether to unlock. SaveValues issues one write per field and device and counts them, so that
 * ValueWritten and RWError can decide through CheckSaveStatus when the save has finished. The
 * shared m_init flag marks the steps that fill fields in code, so those changes neither mark the
 * layout as changed nor trigger reloads.
 */
using DevComponents.DotNetBar;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Ixdalin.VideoSDK.GCALib;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.BaseComponents;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Top-down panel. Its first entry is the monitor selector built in InitializeComponent,
    /// followed by the five child controls added in CreateControls. The selected monitor index plus
    /// one is the decoder number used as the index for every read and write.
    /// </summary>
    public class MpegDecoderControl : FlowLayoutPanel
    {
        // CONF_MONITOR_NAME
        private const OpCode MonitorNameRead = (OpCode)0x028A1430;
        /// <summary>
        /// Read and write codes come in pairs that differ only in the last hex digit. The read
        /// codes are requested in SetForwarderValues, and the write codes are passed to
        /// WriteDeviceValue and matched in ValueWritten and RWError.
        /// </summary>
        private const OpCode MonitorNameWrite = (OpCode)0x028A1431;
        // CONF_VIDEO_OUT_STANDARD
        private const OpCode VideoOutStandardRead = (OpCode)0x07000130;
        private const OpCode VideoOutStandardWrite = (OpCode)0x07000131;
        // CONF_VIDEO_OUT_WINDOWLAYOUT
        private const OpCode VideoOutWindowLayoutRead = (OpCode)0x09A20C30;
        private const OpCode VideoOutWindowLayoutWrite = (OpCode)0x09A20C31;
        // CONF_VIDEO_OUT_MONITOR_SPEC
        private const OpCode VideoOutMonitorSpecRead = (OpCode)0x07080C30;
        private const OpCode VideoOutMonitorSpecWrite = (OpCode)0x07080C31;

        private MpegDecoder m_parent = null;
        /// <summary>
        /// Number of writes issued by the last SaveValues call; CheckSaveStatus compares it with
        /// the response and error counts below.
        /// </summary>
        private int m_valuesToSave = 0;
        /// <summary>
        /// Raised by ValueWritten for every confirmation that arrives while the parent is not
        /// frozen, before the id is checked.
        /// </summary>
        private int m_responseCount = 0;
        /// <summary>
        /// Counts the write errors reported to RWError since the last SaveValues.
        /// </summary>
        private int m_rwErrorCount = 0;
        private bool m_readOnly = false;
        /// <summary>
        /// Set by LoadValues when no selected device is a VGA decoder. It decides both whether the
        /// monitor spec is requested and whether SaveValues writes it.
        /// </summary>
        private bool m_loadVideoOutMmonitorSpec = false;
        /// <summary>
        /// While true, value-change events are ignored. It starts true, so events raised before
        /// CreateControls finishes are ignored, and it is cleared at the end of CreateControls,
        /// InitGUI and Reset.
        /// </summary>
        private bool m_init = true;
        /// <summary>
        /// Makes the value map and visibility choices in LoadValues apply once only, from the
        /// device types seen on the first load that passes the type check.
        /// </summary>
        private bool m_isGuiInitialized = false;
        /// <summary>
        /// Devices from the last LoadValues call, reused by InitGUI, SaveValues and
        /// LoadDeviceValues.
        /// </summary>
        private ArrayList m_devices = new ArrayList();
        private DropDownList m_comboBoxMonitorNumber;
        private DynTextBox m_monitorName;

        private DynComboBox m_videoOutputStandard;
        private DynComboBox m_windowLayout;
        private DynTextBox m_vgaWidth;
        private DynTextBox m_vgaHeight;
        /// <summary>
        /// Cleared while SaveValues issues writes, which makes LoadValues return early and keeps
        /// CheckSaveStatus from reporting. Reset and the end of SaveValues set it again.
        /// </summary>
        private bool m_canLoadValues = true;
        private System.ComponentModel.Container components = null;

        public bool ReadOnly
        {
            get { return m_readOnly; }
            set { m_readOnly = value; }
        }

        /// <summary>
        /// Looks up the text in the "MpegDecoder" translation context.
        /// </summary>
        private string tr(string text)
        {
            return Translator.Translate("MpegDecoder", text);
        }

        /// <summary>
        /// Second creation step, reached through MpegDecoder.FinishControlCreation after the
        /// constructor. Until it runs, the five child fields are null, so SetRequestCount, Reset,
        /// LoadValues and SaveValues depend on it.
        /// </summary>
        public void CreateControls()
        {
            m_init = true;

            m_comboBoxMonitorNumber.Label = tr("Monitor");
            m_comboBoxMonitorNumber.Width = this.Width;
            // Offers monitors 1 to 4. InitWindowLayout and the decoder number both rely on index
            // plus one staying in that range.
            for (int monitorNumber = 1; monitorNumber <= 4; monitorNumber++)
                m_comboBoxMonitorNumber.Items.Add(monitorNumber.ToString());
            // Selecting the first entry raises SelectedIndexChanged, but m_init is still true, so
            // the handler returns without resetting or loading.
            m_comboBoxMonitorNumber.SelectedIndex = 0;

            this.m_monitorName = DynControlFactory.CreateDynControl<DynTextBox>("MonitorName", m_parent);
            this.m_monitorName.DControl.Width = this.Width;
            // Label: Monitor name
            this.m_monitorName.DControl.Label = tr("Monitor name");
            this.m_monitorName.DControl.TabIndex = 1;
            this.m_monitorName.valueChanged += OnValueChanged;
            this.Controls.Add(this.m_monitorName.Control);

            this.m_videoOutputStandard = DynControlFactory.CreateDynControl<DynComboBox>("VideoOutputStandard", m_parent);
            // Label: Standard
            this.m_videoOutputStandard.DControl.Label = tr("Standard");
            this.m_videoOutputStandard.DControl.Width = this.Width;
            this.m_videoOutputStandard.DControl.TabIndex = 2;
            this.m_videoOutputStandard.DControl.DropDownStyle = ComboBoxStyle.DropDownList;
            this.m_videoOutputStandard.valueChanged += OnValueChanged;
            // The standard control gets a second handler, which enables or disables the VGA size
            // fields when the user picks another standard.
            this.m_videoOutputStandard.valueChanged += OnVideoOutputStandardChanged;
            this.Controls.Add(this.m_videoOutputStandard.Control);

            this.m_windowLayout = DynControlFactory.CreateDynControl<DynComboBox>("WindowLayout", m_parent);
            this.m_windowLayout.DControl.Width = this.Width;
            this.m_windowLayout.DControl.TabIndex = 3;
            // Label: Window layout
            this.m_windowLayout.DControl.Label = tr("Window layout");
            // The value map below stores "0" or "1". InitGUI derives that value from the layout
            // byte length, and SaveValues turns it back into a byte array.
            this.m_windowLayout.DControl.DropDownStyle = ComboBoxStyle.DropDownList;
            // 0-Single view (only monitor 1), 1-Quad view (only monitor 1 and 3)
            this.m_windowLayout.SetValueMap(tr("0=Single view|1=Quad view"));
            this.m_windowLayout.valueChanged += OnValueChanged;
            this.Controls.Add(this.m_windowLayout.Control);

            this.m_vgaWidth = DynControlFactory.CreateDynControl<DynTextBox>("vgaWidth", m_parent);
            // Label: VGA screen size: Width [mm]
            this.m_vgaWidth.DControl.Label = tr("VGA screen size") + ": " + tr("Width [mm]");
            // Width and height are shown in millimetres and stored as 16-bit words in the monitor
            // spec, so SaveValues accepts only 0 to 65535.
            this.m_vgaWidth.DControl.Width = this.Width;
            this.m_vgaWidth.DControl.TabIndex = 4;
            this.m_vgaWidth.valueChanged += OnValueChanged;
            this.Controls.Add(this.m_vgaWidth.Control);

            this.m_vgaHeight = DynControlFactory.CreateDynControl<DynTextBox>("vgaHeight", m_parent);
            // Label: VGA screen size: Height [mm]
            this.m_vgaHeight.DControl.Label = tr("VGA screen size") + ": " + tr("Height [mm]");
            this.m_vgaHeight.DControl.Width = this.Width;
            this.m_vgaHeight.DControl.TabIndex = 5;
            this.m_vgaHeight.valueChanged += OnValueChanged;
            this.Controls.Add(this.m_vgaHeight.Control);

            // From here on, the handlers attached above react to user edits.
            m_init = false;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent"></param>
        public MpegDecoderControl(MpegDecoder parent)
        {
            // Builds only the monitor selector; the other controls need the parent reference and
            // are made later in CreateControls.
            InitializeComponent();
            m_parent = parent;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only when it exists and disposal is explicit.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            m_comboBoxMonitorNumber = new DropDownList();
            this.SuspendLayout();
            //
            // m_comboBoxMonitorNumber
            //
            m_comboBoxMonitorNumber.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            m_comboBoxMonitorNumber.FormattingEnabled = true;
            m_comboBoxMonitorNumber.Name = "m_comboBoxMonitorNumber";
            m_comboBoxMonitorNumber.Width = IxdalinStyle.GetControlWidth(m_comboBoxMonitorNumber);
            m_comboBoxMonitorNumber.TabIndex = 7;
            m_comboBoxMonitorNumber.SelectedIndexChanged += new System.EventHandler(this.m_comboBoxMonitorNumber_SelectedIndexChanged);
            this.Controls.Add(m_comboBoxMonitorNumber);
            // 
            // MpegDecoderControl
            // 
            this.Name = "MpegDecoderControl";
            this.FlowDirection = FlowDirection.TopDown;
            this.Size = new Size(m_comboBoxMonitorNumber.Width, WinUtil.REM(23));
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        // GUI (Init)
        private void InitGUI()
        {
            // The AddValue calls below must not mark the layout as changed.
            m_init = true;
            // Selected index 0 gives decoder number 1; every GetString and GetByteArray call reads
            // the entry for that number.
            ushort deviceDecoderNumber = (ushort)(m_comboBoxMonitorNumber.SelectedIndex + 1);
            // Each device adds one value per field. SaveValues later skips any field whose
            // MultipleValue is set.
            foreach (IDevice dev in m_devices)
            {
                if (dev != null)
                {
                    // 0x028A = 650 = CONF_MONITOR_NAME
                    RcpPlusValue val = dev.GetDeviceValue(0x028A);
                    if (val != null)
                        m_monitorName.AddValue(null, val.GetString(deviceDecoderNumber), null);

                    // 0x0700 = 1792 = CONF_VIDEO_OUT_STANDARD
                    val = dev.GetDeviceValue(0x0700);
                    if (val != null)
                        m_videoOutputStandard.AddValue(null, val.GetString(deviceDecoderNumber), null);

                    // 0x09A2 = 2466 = CONF_VIDEO_OUT_WINDOWLAYOUT
                    val = dev.GetDeviceValue(0x09A2);
                    if (val != null)
                    {
                        // Layout arrays are read in the shapes SaveValues writes: a 3-byte array
                        // means single view, and any other length means quad view. Example:
                        // {0,1,1} shows "0", {0,2,1,2,3,4} shows "1", and a missing array also
                        // shows "0".
                        byte[] windowLayout = val.GetByteArray(deviceDecoderNumber);
                        // 0=Single view(only monitor 1), 1 = Quad view(only monitor 1 and 3)
                        m_windowLayout.AddValue(null, (windowLayout == null || windowLayout.Length == 3) ? "0" : "1", null);
                    }

                    // 0x0708 = 1800 = CONF_VIDEO_OUT_MONITOR_SPEC
                    val = dev.GetDeviceValue(0x0708);
                    if (val != null)
                    {
                        byte[] configVideoOutMonitorSpec = val.GetByteArray(deviceDecoderNumber);
                        // Word (16 Bit), Width [mm]
                        string w = tr("Undefined");
                        // Word (16 Bit), Height [mm]
                        string h = tr("Undefined");
                        // Bytes 0–1 hold the width and bytes 2–3 the height. An array shorter than
                        // four bytes, or a zero word, leaves the translated "Undefined" text.
                        // Example: a width word of 520 and a height word of 0 show "520" and
                        // "Undefined".
                        if (configVideoOutMonitorSpec != null && configVideoOutMonitorSpec.Length >= 4)
                        {
                            ushort configVideoOutMonitorSpec_vgaWidth = ConvertArray.ToUInt16(configVideoOutMonitorSpec, 0);
                            if (configVideoOutMonitorSpec_vgaWidth != 0)
                                w = configVideoOutMonitorSpec_vgaWidth.ToString();
                            ushort configVideoOutMonitorSpec_vgaHeight = ConvertArray.ToUInt16(configVideoOutMonitorSpec, 2);
                            if (configVideoOutMonitorSpec_vgaHeight != 0)
                                h = configVideoOutMonitorSpec_vgaHeight.ToString();
                        }
                        m_vgaWidth.AddValue(null, w, null);
                        m_vgaHeight.AddValue(null, h, null);
                    }
                }
            }

            // Check standard values
            CheckVideoOutMonitorSpecControls();

            // Clearing the flag ends the quiet period that LoadValues started, so edits from now
            // on mark the layout as changed.
            m_init = false;
        }

        /// <summary>
        /// Initializes the combo box "window layout" corresponding to the selected device decoder number.
        /// </summary>
        private void InitWindowLayout()
        {
            // Decoder numbers 1 and 3 show the layout selector, and 2 and 4 hide it. SaveValues
            // also uses this visibility to decide whether the monitor spec may be written.
            switch (m_comboBoxMonitorNumber.SelectedIndex + 1)
            {
                // Decoder1 and Decoder3 support window layout
                case 1:
                case 3:
                    m_windowLayout.DControl.Visible = true;
                    break;
                case 2:
                case 4:
                    m_windowLayout.DControl.Visible = false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Called through MpegDecoder.ValueWritten for each write confirmation.
        /// </summary>
        public void ValueWritten(string id)
        {
            // Model of DOM is still loaded since there is the tab change involved
            if ((m_parent == null) || (m_parent.State == ControlState.Freeze))
                return;

            // The counter rises even for ids outside the four write codes, but only a matching id
            // goes on to CheckSaveStatus.
            m_responseCount++;
            if (!DynUtil.EqualID(MonitorNameWrite, id) /* CONF_MONITOR_NAME */ &&
                !DynUtil.EqualID(VideoOutStandardWrite, id) /* CONF_VIDEO_OUT_STANDARD */ &&
                !DynUtil.EqualID(VideoOutWindowLayoutWrite, id) /* CONF_VIDEO_OUT_WINDOWLAYOUT */ &&
                !DynUtil.EqualID(VideoOutMonitorSpecWrite, id) /* CONF_VIDEO_OUT_MONITOR_SPEC */)
                return;

            CheckSaveStatus();
        }

        /// <summary>
        /// Hands the parent's request count to all five child controls; MpegDecoder.LoadValues
        /// calls this before Reset and loading.
        /// </summary>
        public void SetRequestCount(int val)
        {
            m_monitorName.RequestCount = val;
            m_videoOutputStandard.RequestCount = val;
            m_windowLayout.RequestCount = val;
            m_vgaWidth.RequestCount = val;
            m_vgaHeight.RequestCount = val;
        }


        /// <summary>
        /// SaveValues method is called by MpegDecoder parent when the user clickes on the icon Save.
        /// The method's responsibility is setting the device values corresponding to the GUI.
        /// </summary>
        public void SaveValues()
        {
            // Reset for save actions
            m_valuesToSave = 0;
            // The three counters restart so that CheckSaveStatus judges only this save.
            m_responseCount = 0;
            m_rwErrorCount = 0;

            // Blocks LoadValues and holds back CheckSaveStatus while the writes below are issued.
            m_canLoadValues = false;

            ushort deviceDecoderNumber = (ushort)(m_comboBoxMonitorNumber.SelectedIndex + 1);
            byte confVideoOutStandard = 0;
            if (!m_videoOutputStandard.MultipleValue)
            {
                try
                {
                    // A standard that is not a number is logged and aborts the save before any
                    // write.
                    confVideoOutStandard = Convert.ToByte(m_videoOutputStandard.ValueString);
                }
                catch
                {
                    CmLog.Log(LoggingType.MainModule, "Could not parse CONF_VIDEO_OUT_STANDARD");
                    return;
                }
            }

            bool useVgaMonitorSpec = false;
            // True for PAL ("1"), NTSC ("2") or a mix of standards across devices; in those cases
            // the VGA size is not written.
            if (m_videoOutputStandard.MultipleValue || m_videoOutputStandard.ValueString == "1"/*Pal*/ || m_videoOutputStandard.ValueString == "2"/*Ntsc*/)
                useVgaMonitorSpec = true;

            byte[] configVideoOutWindowLayout = null;
            if (!m_windowLayout.MultipleValue)
            {
                // Only "0" gives single view; any other value, including "1", gives the six-byte
                // quad layout.
                if (m_windowLayout.ValueString == "0")
                {
                    // Window layout/Single view (only monitor 1)
                    // [0] = layout (always 0 for spot display),
                    // [1] = region count (always 1 for this GUI),
                    // [2] = layout code (1 means top-left)
                    configVideoOutWindowLayout = new byte[3] { 0, 1, 1 };
                }
                else
                {
                    // Window layout/Quad view (only monitor 1 and 3)
                    // [0] = layout (always 0 for spot display),
                    // [1] = region count (always 2 for this GUI)
                    configVideoOutWindowLayout = new byte[6] { 0, 2, 1, 2, 3, 4 };
                }
            }

            ushort configVideoOutMonitorSpec_vgaWidth = 0;
            ushort configVideoOutMonitorSpec_vgaHeight = 0;
            // Sizes are parsed only when both fields agree across devices. Empty, non-numeric
            // (such as "Undefined") or out-of-range text like "70000" leaves 0, because the
            // conversion error is caught.
            if (!m_vgaWidth.MultipleValue && !m_vgaHeight.MultipleValue)
            {
                // 0 is used for other standards or if undefined
                if (m_vgaWidth.ValueString.Length > 0)
                {
                    try
                    {
                        configVideoOutMonitorSpec_vgaWidth = Convert.ToUInt16(m_vgaWidth.ValueString);
                    }
                    catch { }
                }

                // 0 is used for other standards or if undefined
                if (m_vgaHeight.ValueString.Length > 0)
                {
                    try
                    {
                        configVideoOutMonitorSpec_vgaHeight = Convert.ToUInt16(m_vgaHeight.ValueString);
                    }
                    catch { }
                }
            }

            // Each write below raises m_valuesToSave first, so the count matches the writes
            // issued. Example: two devices with name, standard and layout all unambiguous give 6,
            // plus any monitor spec writes.
            foreach (IDevice dev in m_devices)
            {
                if (dev != null)
                {
                    if (!m_monitorName.MultipleValue)
                    {
                        m_valuesToSave++;
                        // 0x028A = 650 = CONF_MONITOR_NAME
                        dev.WriteDeviceValue(MonitorNameWrite, deviceDecoderNumber, m_monitorName.ValueString, m_parent.GetValueOptions(null));
                    }
                    if (!m_videoOutputStandard.MultipleValue)
                    {
                        m_valuesToSave++;
                        // 0x0700 = 1792 = CONF_VIDEO_OUT_STANDARD
                        dev.WriteDeviceValue(VideoOutStandardWrite, deviceDecoderNumber, confVideoOutStandard, m_parent.GetValueOptions(null));
                    }
                    if (!m_windowLayout.MultipleValue)
                    {
                        m_valuesToSave++;
                        // 0x09A2 = 2466 = CONF_VIDEO_OUT_WINDOWLAYOUT
                        dev.WriteDeviceValue(VideoOutWindowLayoutWrite, deviceDecoderNumber, configVideoOutWindowLayout, m_parent.GetValueOptions(null));
                    }

                    // We don't have TVMS_MONITOR_SPEC_MODIFIED flag so we need to save always.
                    // Save spec only if
                    // > The device is visible.
                    // > The selected monitor number is 1 or 3.
                    // > We don't want VGA preset (used for other standards like PAL or NTSC).
                    // > All the input fields are unambiguous.
                    if (m_windowLayout.DControl.Visible && !useVgaMonitorSpec && !m_vgaWidth.MultipleValue && !m_vgaHeight.MultipleValue)
                    {
                        // 0x0708 = 1800 = CONF_VIDEO_OUT_MONITOR_SPEC
                        RcpPlusValue val = dev.GetDeviceValue(0x0708);
                        if (val != null)
                        {
                            byte[] configVideoOutMonitorSpec = val.GetByteArray(deviceDecoderNumber);

                            // If there is no stored spec, the stored spec is shorter than four
                            // bytes, or both sizes are 0, a fresh 64-byte zero array is used.
                            // Otherwise the stored bytes after index 3 are kept and only the first
                            // four are replaced.
                            if (configVideoOutMonitorSpec == null || configVideoOutMonitorSpec.Length < 4 || (configVideoOutMonitorSpec_vgaWidth == 0 && configVideoOutMonitorSpec_vgaHeight == 0))
                                configVideoOutMonitorSpec = new byte[64];

                            // [0], [1] = VgaWidth
                            // 0 means undefined
                            // [2], [3] = VgaHeight
                            // 0 means undefined
                            if (configVideoOutMonitorSpec != null && configVideoOutMonitorSpec.Length >= 4)
                            {
                                // Width goes to bytes 0–1 and height to bytes 2–3, the same
                                // offsets InitGUI reads.
                                ConvertArray.FromUInt16(ref configVideoOutMonitorSpec, 0, configVideoOutMonitorSpec_vgaWidth);
                                ConvertArray.FromUInt16(ref configVideoOutMonitorSpec, 2, configVideoOutMonitorSpec_vgaHeight);
                            }

                            // Written only when no VGA decoder is selected, matching the read that
                            // SetForwarderValues requests under the same flag.
                            if (m_loadVideoOutMmonitorSpec)
                            {
                                m_valuesToSave++;
                                // 0x0708 = 1800 = CONF_VIDEO_OUT_MONITOR_SPEC
                                dev.WriteDeviceValue(VideoOutMonitorSpecWrite, deviceDecoderNumber, configVideoOutMonitorSpec, m_parent.GetValueOptions(null));
                            }
                        }
                    }
                }
            }

            // Allows loading again and lets later CheckSaveStatus calls report completion.
            m_canLoadValues = true;
        }

        // Dialog/overview
        public override string ToString()
        {
            // Text summary returned by MpegDecoder.GuiValue, with each child's label and GuiValue
            // in field order.
            IDynControl[] controls = new IDynControl[] { m_monitorName, m_videoOutputStandard, m_windowLayout, m_vgaWidth, m_vgaHeight };

            System.Text.StringBuilder str = new System.Text.StringBuilder();

            // Example result: "Monitor: 1, Monitor name: Entrance, Standard: PAL, …." The monitor
            // entry shows the selected index plus one.
            if (m_comboBoxMonitorNumber != null)
                str.AppendFormat("{0}: {1}", m_comboBoxMonitorNumber.Label, m_comboBoxMonitorNumber.SelectedIndex + 1);

            foreach (IDynControl dc in controls)
            {
                if (dc != null)
                {
                    // Separator
                    if (str.Length > 0)
                        str.Append(", ");
                    str.AppendFormat("{0}: {1}", dc.Info.Label, dc.GuiValue);
                }
            }

            // The period closes the text even when no field was appended.
            str.Append(".");

            return str.ToString();
        }


        /// <summary>
        /// LoadValues method is called by MpegDecoder parent when the CmFrame loads or (re)loads (the corresponding tab).
        /// The method's responsibility is loading device values and calling InitGUI().
        /// </summary>
        public void LoadValues()
        {
            // Model of DOM is still loaded since there is the tab change involved
            if ((m_parent == null) || (m_parent.State == ControlState.Freeze))
                return;

            // Returns while a save is in progress.
            if (!m_canLoadValues)
                return;

            // Disable all controls
            this.Enabled = false;

            // check if device is available
            IEnumerable<IDevice> devices = m_parent.Info.IDynParentControl.IResourceView.Targets.Devices;
            // With no target list nothing is loaded, and the previous device list is kept.
            if (devices == null)
            {
                return;
            }
            // Update local reference
            m_devices.Clear();


            // Assumed true until a VGA decoder is found below.
            m_loadVideoOutMmonitorSpec = true;

            // Check device types all are DECODER
            bool hasDecoder = false;
            bool hasDecoderVga = false;
            foreach (IDevice e in devices)
            {
                IDevice dev = e;
                if (dev != null)
                {
                    m_devices.Add(dev);

                    // Only the two decoder types set a flag. Devices of other types are still
                    // added to m_devices but set neither flag.
                    switch (dev.Type)
                    {
                        // DeviceType.Decoder
                        case DeviceType.DT_Decoder:
                            hasDecoder = true;
                            break;
                        // DeviceType.DecoderVga
                        case DeviceType.DT_DecoderVga:
                            hasDecoderVga = true;
                            m_loadVideoOutMmonitorSpec = false;
                            break;
                    }
                }
            }
            // With no decoder of either kind, the control is locked with a message, and the
            // value-received event is still raised before returning.
            if (!hasDecoder && !hasDecoderVga)
            {
                m_parent.LockControl(tr("Unknown devices."));
                m_parent.SendEventValueReceived();
                return;
            }
            // A mix of plain and VGA decoders also locks the control, because the field set
            // configured below differs per type.
            if (hasDecoder & hasDecoderVga)
            {
                m_parent.LockControl(tr("Not all of the selected devices have equal type."));
                m_parent.SendEventValueReceived();
                return;
            }
            // Stays true through the asynchronous load until InitGUI clears it.
            m_init = true;
            if (!m_isGuiInitialized)
            {
                // Plain decoders get the ten-entry standard list and hide the monitor selector, so
                // they always use decoder number 1. VGA decoders keep the selector, offer only PAL
                // and NTSC, and hide the size fields.
                if (hasDecoder)
                {
                    // The values 3-10 define different layouts and timings needed for a VGA output.
                    // 1:Pal_720_576i_50      |2:Ntsc_720_480i_60     
                    // 3:Vga_1920_1080p_60    |4:Vga_800_600p_60
                    // 5:Vga_640_480p_60      |6:Vga_1280_1024p_60
                    // 7:Vga_2048_1536p_48    |8:Vga_2048_1536p_60
                    // 9:Vga_1920_1200p_60    |10:Vga_2048_1536p_48
                    m_videoOutputStandard.SetValueMap(tr("1=PAL|2=NTSC|3=VGA-Preset 1|4=VGA-Preset 2|5=VGA-Preset 3|6=VGA-Preset 4|7=VGA-Preset 5|8=VGA-Preset 6|9=VGA-Preset 7|10=VGA-Preset 8"));
                    m_comboBoxMonitorNumber.Visible = false;
                }
                else if (hasDecoderVga)
                {
                    m_videoOutputStandard.SetValueMap(tr("1=PAL|2=NTSC"));
                    m_vgaWidth.DControl.Visible = false;
                    m_vgaHeight.DControl.Visible = false;
                }
            }
            m_isGuiInitialized = true;

            // Sets the layout selector's visibility for the current monitor before any values
            // arrive.
            InitWindowLayout();

            // Load device values
            LoadDeviceValues();
        }

        /// <summary>
        /// Starts one ValueForwarderLoadTask per device. All tasks share the same request table and
        /// the ValueForwarderDone callback.
        /// </summary>
        private void LoadDeviceValues()
        {
            // Model of DOM is still loaded since there is the tab change involved
            if ((m_parent == null) || (m_parent.State == ControlState.Freeze))
                return;

            // The table is built once, for the currently selected decoder number.
            Hashtable vals = SetForwarderValues();
            foreach (IDevice dev in m_devices)
            {
                new ValueForwarderLoadTask(m_parent, dev, vals, ValueForwarderDone);
            }
        }

        /// <summary>
        /// Reset method is called by MpegDecoder parent if the selected item has changed.
        /// The method's responsibility is setting the GUI elements to the new (unknown) state.
        /// </summary>
        public void Reset()
        {
            // Runs with m_init set, so the cleared fields do not mark the layout as changed.
            m_init = true;

            m_valuesToSave = 0;
            // Also allows loading again, even if it happens during a save.
            m_canLoadValues = true;

            m_monitorName.Reset();
            m_videoOutputStandard.Reset();
            m_windowLayout.Reset();
            m_vgaWidth.Reset();
            m_vgaHeight.Reset();

            m_init = false;
        }

        private void SetValue(ref int val, RcpPlusValue rcppval, ref bool firstVal, ref bool multiple)
        {
            if (multiple)
                return;

            if (rcppval != null)
            {
                int curVal = rcppval.GetInt(0);
                if (firstVal)
                {
                    firstVal = false;
                    val = curVal;
                }
                else if (val != curVal)
                    multiple = true;
            }
        }

        /// <summary>
        /// Only user edits reach the parent's IsValueChanged flag; while m_init is set, nothing is
        /// reported.
        /// </summary>
        private void SetValueChanged()
        {
            if (m_init == true)
                // no notification during the initialization of the controls
                return;

            m_parent.IsValueChanged = true;
        }

        /// <summary>
        /// Builds the read requests for the selected decoder, keyed by each code's RCP+ tag code.
        /// The monitor spec is included only when m_loadVideoOutMmonitorSpec is set, so VGA
        /// decoders request three values and plain decoders four.
        /// </summary>
        private Hashtable SetForwarderValues()
        {
            Hashtable vals = new();
            int deviceDecoderNumber = m_comboBoxMonitorNumber.SelectedIndex + 1;
            // 0x028A = 650 = CONF_MONITOR_NAME
            vals.Add(RcpPlusValue.GetRcppTagCode(MonitorNameRead), new ForwarderValue(MonitorNameRead, deviceDecoderNumber, 1, 5000, 0));
            // 0x0700 = 1792 = CONF_VIDEO_OUT_STANDARD = VIDEO_OUT[0-1]
            vals.Add(RcpPlusValue.GetRcppTagCode(VideoOutStandardRead), new ForwarderValue(VideoOutStandardRead, deviceDecoderNumber, 1, 5000, 0));
            // 0x09A2 = 2466 = CONF_VIDEO_OUT_WINDOWLAYOUT = FREE_FORM_DATA
            //
            // VIDEO_OUT[0-1] CONF_VIDEO_OUT_STANDARD
            // In case output standard is dedicated to VGA format by user selection or by autodetection,
            // additional special hardware dependend monitor timings can be defined.
            // In this case prior to setting of CONF_VIDEO_OUT_STANDARD the monitor specification must be stored in CONF_VIDEO_OUT_MONITOR_SPEC.
            // Additionally it is required to write CONF_VIDEO_OUT_WINDOWLAYOUT to define which video source is output on which monitor output
            vals.Add(RcpPlusValue.GetRcppTagCode(VideoOutWindowLayoutRead), new ForwarderValue(VideoOutWindowLayoutRead, deviceDecoderNumber, 1, 5000, 0));
            if (m_loadVideoOutMmonitorSpec)
                // 0x0708 = 1800 = CONF_VIDEO_OUT_MONITOR_SPEC
                vals.Add(RcpPlusValue.GetRcppTagCode(VideoOutMonitorSpecRead), new ForwarderValue(VideoOutMonitorSpecRead, deviceDecoderNumber, 1, 5000, 0));

            return vals;
        }

        /// <summary>
        /// RWError method is called by MpegDecoder parent if the response tag contains an error.
        /// </summary>
        /// <param name="id">The RCP+ tag, i.e. the op code</param>
        /// <param name="vo">The value options</param>
        public void RWError(string id, ValueOptions vo)
        {
            // Maps each write code to its field. The monitor spec code flags both width and
            // height, because the two share one value.
            if (RcppUtil.IsEqualTag(id, MonitorNameWrite))
                m_monitorName.ReadWriteError = true;
            if (RcppUtil.IsEqualTag(id, VideoOutStandardWrite))
                m_videoOutputStandard.ReadWriteError = true;
            if (RcppUtil.IsEqualTag(id, VideoOutWindowLayoutWrite))
                m_windowLayout.ReadWriteError = true;
            if (RcppUtil.IsEqualTag(id, VideoOutMonitorSpecWrite))
            {
                m_vgaWidth.ReadWriteError = true;
                m_vgaHeight.ReadWriteError = true;
            }

            // Count write errors only
            if (vo.IsReadOperation == false)
            {
                // Only write failures count toward save completion; read failures just mark the
                // fields.
                m_rwErrorCount++;
                CheckSaveStatus();
            }
        }

        /// <summary>
        /// Completion callback of the load tasks started in LoadDeviceValues.
        /// </summary>
        private void ValueForwarderDone(IDevice device, ValueForwarderEventArgs args)
        {
            // Model of DOM is still loaded since there is the tab change involved
            if ((m_parent == null) || (m_parent.State == ControlState.Freeze))
                return;

            bool Error = false;
            foreach (IDevice dev in m_devices)
            {
                // Any value with a receive error is passed to RWError with an id built from its
                // code; for example, 0x07000130 becomes "rcpp:07000130".
                foreach (KeyValuePair<ushort, ForwarderValue> val in args.Values)
                    if (val.Value.RcpPlusValueStatus.ReceiveError > 0)
                    {
                        RWError("rcpp:" + string.Format("{0:X8}", (uint)val.Value.OpCode), new ValueOptions() { Status = -1 });
                        Error = true;
                    }
            }
            // If an error occurred, this control will be locked.
            if (Error)
            {
                // A single failed value locks the whole control through OnLoadDone(false), and
                // InitGUI is skipped.
                m_parent.OnLoadDone(false);
                return;
            }

            // Fills all fields from the devices' values; OnLoadDone(true) then puts the parent in
            // the ReadOnly state.
            InitGUI();
            // Enable all controls by calling OnLoadDone
            m_parent.OnLoadDone(true);
        }

        private void OnValueChanged(IDynControl idc)
        {
            SetValueChanged();
        }

        /// <summary>
        /// Enables the size fields only for the VGA presets, and ignores changes made in code.
        /// </summary>
        private void OnVideoOutputStandardChanged(IDynControl idc)
        {
            if (m_init == true)
                // no notification during the initialization of the controls
                return;

            CheckVideoOutMonitorSpecControls();
        }

        /// <summary>
        /// Changing the monitor clears all fields through the parent, updates layout visibility,
        /// and reloads for the new decoder number.
        /// </summary>
        private void m_comboBoxMonitorNumber_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_init == true)
                // no notification during the initialization of the controls
                return;

            m_parent.Reset();
            InitWindowLayout();
            LoadDeviceValues();
        }

        /// <summary>
        /// Reports success once confirmations equal the writes issued. If some writes failed,
        /// responses plus errors reaching the total marks a read/write error instead. Example: 6
        /// writes, 5 confirmations and 1 error set ReadWriteError.
        /// </summary>
        public void CheckSaveStatus()
        {
            if (m_responseCount == m_valuesToSave && m_canLoadValues)
            {
                m_parent.SendEventValueSaved();
            }
            else if (m_responseCount + m_rwErrorCount == m_valuesToSave && m_canLoadValues)
            {
                m_parent.ReadWriteError = true;
            }
        }

        /// <summary>
        /// PAL, NTSC or a mix of standards disables width and height; values 3 to 10 enable them.
        /// </summary>
        private void CheckVideoOutMonitorSpecControls()
        {
            bool vgaPreset = false;
            if (m_videoOutputStandard.MultipleValue || m_videoOutputStandard.ValueString == "1"/*Pal*/ || m_videoOutputStandard.ValueString == "2"/*Ntsc*/)
                vgaPreset = true;
            m_vgaWidth.DControl.Enabled = !vgaPreset;
            m_vgaHeight.DControl.Enabled = !vgaPreset;
        }
    }


    /// <summary>
    /// Summary description for MpegDecoder.
    /// </summary>
    public class MpegDecoder : DynControl<MpegDecoderControl>, IDynControlGroup
    {
        /// <summary>
        /// Registers this control under "mpegdecoder" with CreateDynControl as its factory; each
        /// get builds a new ClassInfo.
        /// </summary>
        public override ClassInfo ClassInfo
        {
            get { return new ClassInfo("mpegdecoder", CreateDynControl); }
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new MpegDecoder();
        }

        /// <summary>
        /// Request counts are passed down first, then Reset clears the base and panel state, and
        /// then the panel starts loading.
        /// </summary>
        public override void LoadValues()
        {
            DControl.SetRequestCount(RequestCount);
            Reset();
            DControl.LoadValues();
        }

        internal void OnLoadDone(bool success)
        {
            // Success leaves the control read-only; failure locks it.
            SetState(success ? ControlState.ReadOnly : ControlState.Locked);
        }

        public override void SaveValues()
        {
            DControl.SaveValues();
        }

        public override void Reset()
        {
            base.Reset();
            DControl.Reset();
        }

        public override void ValueWritten(string id, ValueOptions vo)
        {
            DControl.ValueWritten(id);
        }

        public override void RWError(string id, ValueOptions vo)
        {
            DControl.RWError(id, vo);
        }

        /// <summary>
        /// Shows the panel's text summary; assigning a value does nothing.
        /// </summary>
        public override string GuiValue
        {
            get { return DControl.ToString(); }
            set { }
        }

        protected List<IDynControl> m_childControls = new List<IDynControl>();

        public MpegDecoder()
        {
            // The panel keeps this instance as its parent for creating child controls, state
            // checks and load/save notifications.
            m_control = new MpegDecoderControl(this);
        }

        /// <summary>
        /// Completes creation by building the child controls, which need this instance to exist.
        /// </summary>
        public override void FinishControlCreation()
        {
            DControl.CreateControls();
        }

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public IEnumerable<IDynControl> ChildControls
        {
            get
            {
                return m_childControls;
            }
        }

        /// <summary>
        /// Adding a control that is already present has no effect, so this method never adds
        /// duplicates.
        /// </summary>
        public void AddControl(IDynControl control)
        {
            if (!m_childControls.Contains(control))
            {
                m_childControls.Add(control);
            }
        }

        /// <summary>
        /// Removing a control that is not in the list has no effect.
        /// </summary>
        public void RemoveControl(IDynControl control)
        {
            if (m_childControls.Contains(control))
            {
                m_childControls.Remove(control);
            }
        }
    }
}
