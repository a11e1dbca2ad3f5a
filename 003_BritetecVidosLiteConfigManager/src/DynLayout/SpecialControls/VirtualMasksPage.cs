/*
 * A Windows Forms page that edits one mask region of a device at a time, chosen by index from a
 * combo box, drawn as a rectangle in a grid editor over a snapshot that refreshes about once a
 * second. InitGUI fills the combo and asks the device for the selected index's values, and
 * SetValue applies incoming values to the controls by id. User edits raise bits in
 * m_controlChanged, and SaveValues sends only the groups whose bits are set. m_init is held true
 * while code itself changes controls, so the change handlers ignore those updates. Activate starts
 * or stops a snapshot loop: a timer tick requests an image, and OnImageReceived restarts the
 * timer, so at most one request is pending.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Britetec.Controls;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using CheckBox = System.Windows.Forms.CheckBox;
using Label = System.Windows.Forms.Label;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls {
  public class VirtualMasksPage : UserControl {
    #region Class Enumerations

    /// <summary>
    /// Bit flags ORed into m_controlChanged; SaveValues tests GlobalChange alone, and Mask and
    /// MaskEnabled together, to decide which commands to send.
    /// </summary>
    public enum ControlEn {
      GlobalChange = 0x1,
      Mask = 0x2,
      MaskEnabled = 0x4
    }

    #endregion

    #region Class Attributes

    private VirtualMasksControl m_parent;
    private int m_id;

    /// <summary>
    /// True while code sets controls itself; every change handler returns early when it is set, so
    /// those updates are not recorded as user edits.
    /// </summary>
    private bool m_init;
    private bool m_active;
    /// <summary>
    /// Holds ControlEn bits for edits made since Reset last set it to zero.
    /// </summary>
    private int m_controlChanged;
    private Timer m_snapshotTimer;
    /// <summary>
    /// Zero-based index of the shown mask, equal to the selected combo item's ID minus one; it
    /// starts at 0.
    /// </summary>
    private int m_lastSelectedVirtualMask;
    private WebImageLoader m_imageLoader;

    private GridBoxEditor m_gridBoxEditor;
    /// <summary>
    /// One element only: the editor shows the selected mask, and SetValue and SaveValues read and
    /// write element 0.
    /// </summary>
    private Area[] m_privacyZonePos = new Area[1];

    private IContainer components;
    private TableLayoutPanel m_tableLayoutPanel;
    private Label m_labelDisableMasks;
    private Label m_labelVirtualMask;
    private CheckBox m_checkBoxDisableMask;
    private Panel m_panelVirtualMask;
    private ComboBox m_comboBoxVirtualMask;
    private CheckBox m_checkBoxVirtualMaskEnabled;
    private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonViewLiveVideo;

    #endregion

    #region Public Properties

    public int ID {
      get { return m_id; }
    }

    #endregion

    #region Constructor, Destructor

    private string tr(string text) {
      return Translator.Translate("VirtualMasksPage", text);
    }

    public VirtualMasksPage(VirtualMasksControl parent, int id) {
      InitializeComponent();

      m_parent = parent;
      m_id = id;

      m_init = true;
      // Grows the table before the editor is placed, because the editor's Y position is taken from
      // the table's Bottom.
      m_tableLayoutPanel.Height += WinUtil.REM_0_5;

      m_snapshotTimer = new Timer();
      m_snapshotTimer.Interval = 1000;
      m_snapshotTimer.Tick += SnapshotTimerEventProcessor;

      m_gridBoxEditor = new Britetec.VidosLite.ConfigManager.Controls.GridBoxEditor();
      m_gridBoxEditor.Location = new Point(WinUtil.REM_0_5, m_tableLayoutPanel.Bottom + WinUtil.REM_1);
      int gridBoxEditorWidth = this.Width - WinUtil.REM_1;
      // Height keeps a 4:3 ratio to the width; for example, a width of 400 gives 400 / 1.333 =
      // 300.
      m_gridBoxEditor.Size = new System.Drawing.Size(gridBoxEditorWidth, (int)(gridBoxEditorWidth / ((float)4 / 3)));
      m_gridBoxEditor.areaChanged += new Britetec.VidosLite.ConfigManager.Controls.GridBoxEditor.AreaChanged(m_gridBoxEditor_areaChanged);
      Controls.Add(m_gridBoxEditor);

      m_imageLoader = new WebImageLoader(this);
      m_imageLoader.imageReceived = OnImageReceived;

      // Runs once, because the array has a single element.
      for (int i = 0; i < m_privacyZonePos.Length; i++) {
        m_privacyZonePos[i] = new Britetec.VidosLite.ConfigManager.Controls.Area();
        m_privacyZonePos[i].Text = string.Format(tr("Mask {0}"), i + 1);
      }

      m_init = false;
    }

    protected override void Dispose(bool disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Leaves m_init set to true for the programmatic updates below.
    /// </summary>
    public void InitGUI() {
      m_init = true;

      // Fills the combo only on the first call, with 24 entries for the listed device types and 15
      // for all others.
      if (m_comboBoxVirtualMask.Items.Count == 0) {
        int maxPrivacyZones = 15;
        switch (m_parent.SharedValues.Device.Type) {
          case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.VSC2XX_IPDomeVA_Bullet_PerformancePTZ:
          case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.VSC3XX_IPDome_Flexidome:
          case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.VSC6XX_IPDomeVA_Flexidome:
          case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.VSC7XX_IPDome_Flexidome_PTZ:
          case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.VSCAXX_IPFM_TransportationDevice:
          case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.VSCBXX_IPIndoorV1AndTGDenver:
          case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.VSCCXX_IPIndoorV2:
          case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.VSCDXX_IPExteriorV1AndV2:
          case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.VSCNXX_IPSeries5Indoor:
          case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.VSCOXX_IPSeries5Exterior:
          case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.VSCWXX_IPWheelchair_V2:
          case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.MIC:
            maxPrivacyZones = 24;
            break;
        }

        // Items carry one-based IDs; with 15 entries they are "1".."15" with IDs 1..15.
        for (int i = 1; i <= maxPrivacyZones; ++i) {
          m_comboBoxVirtualMask.Items.Add(new ComboBoxItem(i.ToString(), i));
        }
      }

      m_buttonViewLiveVideo.Visible = m_parent.SharedValues.Device.IsPTZCamera;

      // Starting height only; OnImageReceived later recomputes it from the snapshot's aspect
      // ratio.
      if (IsHD()) {
        m_gridBoxEditor.Height = 297;
      } else {
        m_gridBoxEditor.Height = 432;
      }

      int gridBoxEditorMaxCoord = 10000;
      // Passes the editor's pixel size, with 10000 as the maximum coordinate on both axes.
      m_gridBoxEditor.Logic.SetSettings(0, 0, m_gridBoxEditor.Width, m_gridBoxEditor.Height, gridBoxEditorMaxCoord, gridBoxEditorMaxCoord);
      SetPrivacyZoneColors();
      m_gridBoxEditor.Logic.Area = m_privacyZonePos;
      m_gridBoxEditor.Refresh();

      // The SelectedIndexChanged handler returns early while m_init is set, so the settings are
      // loaded explicitly on the next line.
      m_comboBoxVirtualMask.SelectedIndex = m_lastSelectedVirtualMask;
      LoadSelectedSettings(m_lastSelectedVirtualMask);
    }

    public void Activate(bool active) {
      m_active = active;

      if (m_active) {
        m_snapshotTimer.Start();
      } else {
        m_snapshotTimer.Stop();
      }
    }

    /// <summary>
    /// Clears the change bits and zeroes the mask coordinates under m_init, so the checkbox change
    /// below raises no flag. The disable checkbox keeps its current state.
    /// </summary>
    public void Reset() {
      m_init = true;
      m_controlChanged = 0;

      for (int i = 0; i < m_privacyZonePos.Length; i++) {
        m_privacyZonePos[i].X1 = m_privacyZonePos[i].X2 = m_privacyZonePos[i].Y1 = m_privacyZonePos[i].Y2 = 0;
      }

      m_checkBoxVirtualMaskEnabled.Checked = false;

      m_init = false;
    }

    /// <summary>
    /// Returns true when id matches one of three known ids, even if the value could not be
    /// converted. A null value returns false and changes nothing.
    /// </summary>
    public bool SetValue(string id, object val, ValueOptions vo) {
      if (val == null) {
        return false;
      }

      m_init = true;
      bool hit = false;

      // A device value of 1 leaves the disable box unchecked, and any other integer checks it; for
      // example, 0 checks it. Conversion errors are swallowed.
      if (id == "bicom:0008024001us") { // 8:24.001
        try {
          if (Convert.ToInt32(val) == 1) {
            m_checkBoxDisableMask.Checked = false;
          } else {
            m_checkBoxDisableMask.Checked = true;
          }
        } catch {}
        hit = true;
      } else if (Garnerex.DormeTra.ConfigManager.Shared.Constants.BiCom.BiCom.RegExVMEnabled.Match(id).Success) {
        try {
          if (Convert.ToInt32(val) > 0) {
            m_checkBoxVirtualMaskEnabled.Checked = true;
          } else {
            m_checkBoxVirtualMaskEnabled.Checked = false;
          }
        } catch {}
        hit = true;

      } else if (Garnerex.DormeTra.ConfigManager.Shared.Constants.BiCom.BiCom.RegExVMMask.Match(id).Success) {
        // The cast throws outside the try block if val is not a byte array. Eight bytes hold four
        // 16-bit values at offsets 0, 2, 4 and 6, read as X1, X2, Y1 and Y2. Any other length
        // leaves the area unchanged but still counts as a hit.
        byte[] arr = (byte[])val;

        if (arr != null && arr.Length == 8) {
          m_privacyZonePos[0].X1 = ConvertArray.ToInt16(arr, 0);
          m_privacyZonePos[0].X2 = ConvertArray.ToInt16(arr, 2);
          m_privacyZonePos[0].Y1 = ConvertArray.ToInt16(arr, 4);
          m_privacyZonePos[0].Y2 = ConvertArray.ToInt16(arr, 6);
          m_privacyZonePos[0].Text = (m_lastSelectedVirtualMask + 1).ToString();
        }

        hit = true;
      } 

      m_init = false;
      return hit;
    }


    /// <summary>
    /// Maps three command templates to the given zero-based index and requests each value from the
    /// device, in this order.
    /// </summary>
    private void LoadSelectedSettings(int index) {
      string bicom = Garnerex.DormeTra.ConfigManager.Shared.Converters.BiComConverter.ConvertCommand("bicom:000838.081us", index);
      m_parent.SharedValues.Device.ReadBiComValue(bicom, m_parent.m_parent.GetValueOptions(bicom));

      bicom = Garnerex.DormeTra.ConfigManager.Shared.Converters.BiComConverter.ConvertCommand("bicom:000838.301a", index); // virtual mask area
      m_parent.SharedValues.Device.ReadBiComValue(bicom, m_parent.m_parent.GetValueOptions(bicom));

      bicom = Garnerex.DormeTra.ConfigManager.Shared.Converters.BiComConverter.ConvertCommand("bicom:000838.101us", index); // virtual mask enabled
      m_parent.SharedValues.Device.ReadBiComValue(bicom, m_parent.m_parent.GetValueOptions(bicom));
    }

    private void SetPrivacyZones(byte[] arr) {
      int pos = 4;
      for (int i = 0; i < m_privacyZonePos.Length; i++) {
        m_privacyZonePos[i].X1 = arr[pos + 0] + 1;
        m_privacyZonePos[i].Y1 = arr[pos + 1] + 1;
        m_privacyZonePos[i].X2 = arr[pos + 2] + 1;
        m_privacyZonePos[i].Y2 = arr[pos + 3] + 1;
        if (m_privacyZonePos[i].X1 == 1 && m_privacyZonePos[i].Y1 == 1 && m_privacyZonePos[i].X2 == 1 && m_privacyZonePos[i].Y2 == 1) {
          m_privacyZonePos[i].X1 = 8 + i * 30;
          m_privacyZonePos[i].Y1 = 10;
          m_privacyZonePos[i].X2 = m_privacyZonePos[i].X1 + 25;
          m_privacyZonePos[i].Y2 = m_privacyZonePos[i].Y1 + 20;
        }
        pos += 4;
      }
    }

    /// <summary>
    /// Colors every area red when the Enabled box is checked and black otherwise. It is called from
    /// InitGUI.
    /// </summary>
    private void SetPrivacyZoneColors() {
      for (int i = 0; i < m_privacyZonePos.Length; i++) {
        m_privacyZonePos[i].Color = (m_checkBoxVirtualMaskEnabled.Checked == true) ? Color.Red : Color.Black;
      }
    }

    /// <summary>
    /// Sends nothing unless a change bit is set. Area, enabled state and a final command are sent
    /// together whenever either Mask or MaskEnabled is set.
    /// </summary>
    public void SaveValues() {
      if ((m_controlChanged & (int)ControlEn.GlobalChange) == (int)ControlEn.GlobalChange) {
        // Inverts the checkbox, so an unchecked disable box sends 1, matching how SetValue reads
        // the value.
        m_parent.SendValue("bicom:0008024002us", !m_checkBoxDisableMask.Checked ? 1 : 0);
      }
      if ((m_controlChanged & ((int)ControlEn.Mask | (int)ControlEn.MaskEnabled)) != 0) {
        // Packs the area with the same offsets SetValue reads: X1 at 0, X2 at 2, Y1 at 4 and Y2 at
        // 6.
        byte[] arr = new byte[8];
        ConvertArray.FromUInt16(ref arr, 0, (UInt16)m_privacyZonePos[0].X1);
        ConvertArray.FromUInt16(ref arr, 2, (UInt16)m_privacyZonePos[0].X2);
        ConvertArray.FromUInt16(ref arr, 4, (UInt16)m_privacyZonePos[0].Y1);
        ConvertArray.FromUInt16(ref arr, 6, (UInt16)m_privacyZonePos[0].Y2);

        // The combo ID minus one gives the same zero-based index LoadSelectedSettings uses. The
        // cast throws if nothing is selected.
        string bicom = Garnerex.DormeTra.ConfigManager.Shared.Converters.BiComConverter.ConvertCommand("bicom:000838.301a", ((ComboBoxItem)m_comboBoxVirtualMask.SelectedItem).ID - 1);
        // Replace changes every "1a" in the converted command to "2a", so the command sent differs
        // from the ...301a form that LoadSelectedSettings requests.
        bicom = bicom.Replace("1a", "2a");
        m_parent.SendValue(bicom, arr);

        bicom = Garnerex.DormeTra.ConfigManager.Shared.Converters.BiComConverter.ConvertCommand("bicom:000838.101us", ((ComboBoxItem)m_comboBoxVirtualMask.SelectedItem).ID - 1);
        // Changes "1us" to "2us" in the same way, for the enabled value.
        bicom = bicom.Replace("1us", "2us");
        m_parent.SendValue(bicom, m_checkBoxVirtualMaskEnabled.Checked != false ? 1 : 0);

        bicom = Garnerex.DormeTra.ConfigManager.Shared.Converters.BiComConverter.ConvertCommand("bicom:000838.080us", ((ComboBoxItem)m_comboBoxVirtualMask.SelectedItem).ID - 1);
        // Sent last, with no value, after the area and the enabled state.
        m_parent.SendValue(bicom);
      }
    }

    #endregion

    #region Private Methods

    private bool IsHD() {
      return m_parent.SharedValues.Device.Capabilities.IsHD;
    }

    /// <summary>
    /// Ignores images that arrive while inactive or before the window handle exists.
    /// </summary>
    private void OnImageReceived(object sender, System.Drawing.Image image) {
      if (!m_active) {
        return;
      }
      if (!IsHandleCreated) {
        return;
      }
      if (image != null) {
        m_gridBoxEditor.Location = new Point(WinUtil.REM_0_5, m_tableLayoutPanel.Bottom + WinUtil.REM_1);
        // Keeps the width and sets the height from the image's aspect ratio; for example, width
        // 520 and a 1920x1080 image give 520 / 1.778 = 292.
        m_gridBoxEditor.Size = new System.Drawing.Size(m_gridBoxEditor.Width, (int)(m_gridBoxEditor.Width / ((float)image.Width / (float)image.Height)));
        // Disposes the previous image before replacing it.
        m_gridBoxEditor.Image?.Dispose();
        m_gridBoxEditor.Image = image;
        m_gridBoxEditor.Refresh();
      }
      // Moves the button below the editor even when no image came back.
      m_buttonViewLiveVideo.Top = m_gridBoxEditor.Bottom + WinUtil.REM_1;
      if ((Settings.Settings.Restrictions & Settings.Settings.RestrictionFlags.NoVideo) != 0) {
        return;
      }
      // Restarts the one-second wait only after an image has arrived, so the next request follows
      // the last response.
      if (m_active) {
        m_snapshotTimer.Start();
      }
    }

    /// <summary>
    /// Stops the timer first, so no new tick fires while a request is pending; OnImageReceived
    /// starts it again.
    /// </summary>
    private void SnapshotTimerEventProcessor(Object myObject, EventArgs myEventArgs) {
      m_snapshotTimer.Stop();
      if (!m_active) {
        return;
      }
      if (m_parent.SharedValues.Device == null) {
        return;
      }
      // Requests a snapshot only when the NoVideo restriction flag is not set. When it is set, the
      // loop stops until Activate(true) is called again.
      if ((Settings.Settings.Restrictions & Settings.Settings.RestrictionFlags.NoVideo) != Settings.Settings.RestrictionFlags.NoVideo) {
        IDevice device = m_parent.SharedValues.Device;
        m_imageLoader.LoadPicture(device.GetSnapshotURL(m_id, "M", true), device);
      }
    }

    /// <summary>
    /// Records an area edit made by the user; no bit is set while m_init is true.
    /// </summary>
    private void m_gridBoxEditor_areaChanged(int index) {
      if (m_init) {
        return;
      }
      m_controlChanged |= (int)ControlEn.Mask;
      m_parent.SetValueChanged();
    }

    private void m_checkBoxDisableMask_CheckedChanged(object sender, EventArgs e) {
      if (m_init) {
        return;
      }
      m_controlChanged |= (int)ControlEn.GlobalChange;
      m_parent.SetValueChanged();
    }

    /// <summary>
    /// Changing the mask index sets no change bit; it stores the new zero-based index and requests
    /// that mask's values.
    /// </summary>
    private void m_comboBoxVirtualMask_SelectedIndexChanged(object sender, EventArgs e) {
      if (m_init) {
        return;
      }

      ComboBoxItem item = m_comboBoxVirtualMask.SelectedItem as ComboBoxItem;
      if (item == null) {
        return;
      }

      m_lastSelectedVirtualMask = item.ID - 1;
      LoadSelectedSettings(m_lastSelectedVirtualMask);
    }

    private void m_checkBoxVirtualMaskEnabled_CheckedChanged(object sender, EventArgs e) {
      if (m_init) {
        return;
      }
      m_controlChanged |= (int)ControlEn.MaskEnabled;
      m_parent.SetValueChanged();
    }

    /// <summary>
    /// Opens a non-modal, topmost live video dialog for this page's ID; a new dialog opens on every
    /// click.
    /// </summary>
    private void m_buttonViewLiveVideo_Click(object sender, EventArgs e) {
      if (m_parent.SharedValues.Device == null) {
        return;
      }
      var dlg = new Dialogs.LiveVideoDialog(m_parent.SharedValues.Device, m_id, Dialogs.LiveVideoDialog.EncoderType.One, false);
      dlg.TopMost = true;
      dlg.Show();
      dlg.Focus();
    }

    #endregion

    #region Component Designer generated code

    private void InitializeComponent() {
      m_tableLayoutPanel = new TableLayoutPanel();
      m_labelDisableMasks = new Label();
      m_labelVirtualMask = new Label();
      m_checkBoxDisableMask = new CheckBox();
      m_panelVirtualMask = new Panel();
      m_comboBoxVirtualMask = new ComboBox();
      m_checkBoxVirtualMaskEnabled = new CheckBox();
      m_buttonViewLiveVideo = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
      m_tableLayoutPanel.SuspendLayout();
      m_panelVirtualMask.SuspendLayout();
      SuspendLayout();
      // 
      // m_tableLayoutPanel
      // 
      m_tableLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      m_tableLayoutPanel.ColumnCount = 2;
      m_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
      m_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
      m_tableLayoutPanel.Controls.Add(m_labelDisableMasks, 0, 0);
      m_tableLayoutPanel.Controls.Add(m_labelVirtualMask, 0, 1);
      m_tableLayoutPanel.Controls.Add(m_checkBoxDisableMask, 1, 0);
      m_tableLayoutPanel.Controls.Add(m_panelVirtualMask, 1, 1);
      m_tableLayoutPanel.Location = new Point(3, 3);
      m_tableLayoutPanel.Name = "m_tableLayoutPanel";
      m_tableLayoutPanel.RowCount = 2;
      m_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, WinUtil.REM_2));
      m_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, WinUtil.REM_2));
      m_tableLayoutPanel.Size = new System.Drawing.Size(534, WinUtil.REM(4d));
      m_tableLayoutPanel.TabIndex = 0;
      // 
      // m_labelDisableMasks
      // 
      m_labelDisableMasks.AutoSize = true;
      m_labelDisableMasks.Location = new Point(3, 0);
      m_labelDisableMasks.Name = "m_labelDisableMasks";
      m_labelDisableMasks.Size = new System.Drawing.Size(75, 13);
      m_labelDisableMasks.TabIndex = 0;
      m_labelDisableMasks.Text = "Disable masks";
      // 
      // m_labelVirtualMask
      // 
      m_labelVirtualMask.AutoSize = true;
      m_labelVirtualMask.Location = new Point(3, 20);
      m_labelVirtualMask.Name = "m_labelVirtualMask";
      m_labelVirtualMask.Size = new System.Drawing.Size(64, 13);
      m_labelVirtualMask.TabIndex = 1;
      m_labelVirtualMask.Text = "Virtual mask";
      // 
      // m_checkBoxDisableMask
      // 
      m_checkBoxDisableMask.AutoSize = true;
      m_checkBoxDisableMask.Location = new Point(270, 3);
      m_checkBoxDisableMask.Name = "m_checkBoxDisableMask";
      m_checkBoxDisableMask.Size = new System.Drawing.Size(15, 14);
      m_checkBoxDisableMask.TabIndex = 2;
      m_checkBoxDisableMask.UseVisualStyleBackColor = true;
      m_checkBoxDisableMask.CheckedChanged += new EventHandler(m_checkBoxDisableMask_CheckedChanged);
      // 
      // m_panelVirtualMask
      // 
      m_panelVirtualMask.Controls.Add(m_checkBoxVirtualMaskEnabled);
      m_panelVirtualMask.Controls.Add(m_comboBoxVirtualMask);
      m_panelVirtualMask.Location = new Point(270, 23);
      m_panelVirtualMask.Name = "m_panelVirtualMask";
      m_panelVirtualMask.Size = new System.Drawing.Size(261, WinUtil.REM_2);
      m_panelVirtualMask.TabIndex = 3;
      // 
      // m_comboBoxVirtualMask
      // 
      m_comboBoxVirtualMask.DropDownStyle = ComboBoxStyle.DropDownList;
      m_comboBoxVirtualMask.FormattingEnabled = true;
      m_comboBoxVirtualMask.Location = new Point(0, 0);
      m_comboBoxVirtualMask.Name = "m_comboBoxVirtualMask";
      m_comboBoxVirtualMask.Width = 146;
      m_comboBoxVirtualMask.TabIndex = 0;
      m_comboBoxVirtualMask.SelectedIndexChanged += new EventHandler(m_comboBoxVirtualMask_SelectedIndexChanged);
      // 
      // m_checkBoxVirtualMaskEnabled
      // 
      m_checkBoxVirtualMaskEnabled.AutoSize = true;
      m_checkBoxVirtualMaskEnabled.Location = new Point(164, 3);
      m_checkBoxVirtualMaskEnabled.Name = "m_checkBoxVirtualMaskEnabled";
      m_checkBoxVirtualMaskEnabled.Size = new System.Drawing.Size(65, 17);
      m_checkBoxVirtualMaskEnabled.TabIndex = 1;
      m_checkBoxVirtualMaskEnabled.Text = "Enabled";
      m_checkBoxVirtualMaskEnabled.UseVisualStyleBackColor = true;
      m_checkBoxVirtualMaskEnabled.CheckedChanged += new EventHandler(m_checkBoxVirtualMaskEnabled_CheckedChanged);
      // 
      // m_buttonViewLiveVideo
      // 
      m_buttonViewLiveVideo.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      m_buttonViewLiveVideo.Location = new Point(402, 592);
      m_buttonViewLiveVideo.Name = "m_buttonViewLiveVideo";
      m_buttonViewLiveVideo.Size = new System.Drawing.Size(132, 23);
      m_buttonViewLiveVideo.TabIndex = 8;
      m_buttonViewLiveVideo.Text = "View Control...";
      m_buttonViewLiveVideo.UseVisualStyleBackColor = true;
      m_buttonViewLiveVideo.Click += new EventHandler(m_buttonViewLiveVideo_Click);
      // 
      // VirtualMasksPage
      // 
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      Controls.Add(m_buttonViewLiveVideo);
      Controls.Add(m_tableLayoutPanel);
      Name = "VirtualMasksPage";
      Size = new System.Drawing.Size(540, 618);
      m_tableLayoutPanel.ResumeLayout(false);
      m_tableLayoutPanel.PerformLayout();
      m_panelVirtualMask.ResumeLayout(false);
      m_panelVirtualMask.PerformLayout();
      ResumeLayout(false);
    }

    #endregion
  }
}
