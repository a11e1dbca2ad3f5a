/*
 * Builds a small camera-control window that sends pan, tilt, zoom, focus, iris and preset commands
 * to a CameraController while a button is held or clicked. The constructor reads the controller's
 * name/value Parameters once to decide which modes, groups and preset buttons are available, and
 * whether presets are numbered or named. Named presets arrive as a "name=tag|name=tag" string,
 * first from Parameters and later through the controller's parametersChanged event, and each
 * arrival rebuilds the preset combo. The m_init flag is raised while the form fills its own
 * controls so that handlers reacting to selection or mode changes stay inert. FormClosing detaches
 * the event before the form goes away.
 */
using Ixdalin.VideoSDK.Live;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Britetec.Controls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Utility;
using Button = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// Press-and-hold buttons start a movement on MouseDown and send a zero command on MouseUp to
    /// stop it, so every movement needs both handlers wired.
    /// </summary>
    public class CameraControlDialog : IxdalinForm
    {
        private System.ComponentModel.IContainer components = null;
        private Ixdalin.VideoSDK.Live.CameraController m_cameraController;
        private IPtzController m_ptzController;
        private System.Windows.Forms.GroupBox m_groupBoxFocus;
        private Button m_buttonFocusNear;
        private Button m_buttonFocusFar;
        private System.Windows.Forms.GroupBox m_groupBoxIris;
        private Button m_buttonIrisClose;
        private Button m_buttonIrisOpen;
        private System.Windows.Forms.GroupBox m_groupBoxPreset;
        private System.Windows.Forms.ComboBox m_comboBoxPreset;
        private Button m_buttonPresetSet;
        private System.Windows.Forms.GroupBox m_groupBoxPanTilt;
        private Button m_buttonUp;
        private Button m_buttonLeft;
        private Button m_buttonDown;
        private Button m_buttonRight;
        private System.Windows.Forms.Label m_labelTiltSpeed;
        private System.Windows.Forms.ComboBox m_comboBoxTiltSpeed;
        private System.Windows.Forms.Label m_labelPanSpeed;
        private System.Windows.Forms.ComboBox m_comboBoxPanSpeed;
        /// <summary>
        /// True until the constructor finishes and around every programmatic selection change;
        /// GoToSelectedPreset and the mode radio handler return early while it is set. If the
        /// constructor returns early for a missing or non-controllable camera, it stays true for
        /// the dialog's lifetime.
        /// </summary>
        private bool m_init = true;
        private System.Windows.Forms.GroupBox m_groupBoxZoom;
        private Button m_buttonZoomOut;
        private Button m_buttonZoomIn;
        private System.Windows.Forms.RadioButton m_radioButtonPtzModeNormalized;
        private System.Windows.Forms.RadioButton m_radioButtonPtzModeAbsolute;
        private string m_id = "";
        private System.Windows.Forms.ToolTip m_tooltip = new System.Windows.Forms.ToolTip();
        private TableLayoutPanel m_tableLayoutPanel;
        private Button m_buttonPresetRemove;
        private Button m_buttonPresetCreate;
        private Button m_buttonPresetGoTo;
        /// <summary>
        /// Name passed to the last SetPreset call from Create; UpdatePresets selects the matching
        /// entry once and then clears it.
        /// </summary>
        private string m_lastAddedPresetName = "";
        /// <summary>
        /// Set when Parameters contains a "Presets" entry; switches go-to from a 1-based number to
        /// the tag of a named entry.
        /// </summary>
        private bool m_useNamedPresets;
        /// <summary>
        /// Upper bound for numbered presets and for enabling Create; kept at 256 when the camera
        /// reports an empty value.
        /// </summary>
        private int m_maximumNumberOfPresets = 256;
        /// <summary>
        /// Set in FormClosing so parametersChanged callbacks that arrive after closing began do
        /// nothing.
        /// </summary>
        private bool m_closing;
        public string ID { get => this.m_id; set => this.m_id = value; }
        /// <summary>
        /// Normalized only when that radio is both checked and enabled; a camera reporting
        /// PTZNormalizedAvailable as false therefore forces Absolute even though the designer
        /// checks Normalized by default.
        /// </summary>
        private PTZModeEnum PTZMode
        {
            get
            {
                return m_radioButtonPtzModeNormalized.Checked && m_radioButtonPtzModeNormalized.Enabled ? PTZModeEnum.Normalized : PTZModeEnum.Absolute;
            }
        }

        /// <summary>
        /// Looks up a UI string under the "CameraControlDialog" translation context.
        /// </summary>
        private string tr(string text)
        {
            return Translator.Translate("CameraControlDialog", text);
        }

        public CameraControlDialog(CameraController cameraController)
        {
            InitializeComponent();

            Icon = IconManager.CmIcon;
            BackColor = ColorScheme.DialogBackgroundColor;

            Text = tr("Camera Control");
            m_groupBoxZoom.Text = tr("Zoom");
            m_buttonZoomIn.Text = tr("In");
            m_buttonZoomOut.Text = tr("Out");
            m_groupBoxFocus.Text = tr("Focus");
            m_buttonFocusNear.Text = tr("Near");
            m_buttonFocusFar.Text = tr("Far");
            m_groupBoxIris.Text = tr("Iris");
            m_buttonIrisClose.Text = tr("Close");
            m_buttonIrisOpen.Text = tr("Open");
            m_groupBoxPreset.Text = tr("Pre-position");
            m_buttonPresetSet.Text = tr("Set...");
            m_groupBoxPanTilt.Text = tr("Pan/tilt");
            m_labelTiltSpeed.Text = tr("Tilt speed");
            m_labelPanSpeed.Text = tr("Pan speed");
            // Pins the dialog to its designed size so it cannot be resized.
            MinimumSize = MaximumSize = Size;

            m_cameraController = cameraController;

            if (m_cameraController == null || !m_cameraController.IsControllable)
            {
                // Leaves the dialog with empty preset and speed lists and m_init still true.
                return;
            }

            if (m_cameraController is IPtzController)
            {
                m_ptzController = (IPtzController)m_cameraController;
                // Only cameras that implement IPtzController get named-preset create/remove/go-to
                // and live preset updates.
                m_ptzController.parametersChanged += PTZController_parametersChanged;
            }

            // Fills the speed lists with the default mode before parameters may disable a mode.
            InitPTSpeed();

            if (m_cameraController.Parameters != null)
            {
                foreach (Ixdalin.VideoSDK.Live.NameValuePair nvp in m_cameraController.Parameters)
                {
                    switch (nvp.Name)
                    {
                        case "PTZNormalizedAvailable":
                            m_radioButtonPtzModeNormalized.Enabled = GuardedConvert.ToBoolean(nvp.Value);
                            break;

                        case "PTZAbsoluteAvailable":
                            m_radioButtonPtzModeAbsolute.Enabled = GuardedConvert.ToBoolean(nvp.Value);
                            break;

                        case "FocusAvailable":
                            m_groupBoxFocus.Visible = GuardedConvert.ToBoolean(nvp.Value);
                            break;

                        case "IrisAvailable":
                            m_groupBoxIris.Visible = GuardedConvert.ToBoolean(nvp.Value);
                            break;

                        case "MaximumNumberOfPresets":
                            if (string.IsNullOrEmpty(nvp.Value))
                            {
                                // An empty value keeps the default of 256.
                                break;
                            }
                            m_maximumNumberOfPresets = GuardedConvert.ToInt32(nvp.Value);
                            break;

                        case "Presets":
                            m_useNamedPresets = true;
                            // UpdatePresets reads m_maximumNumberOfPresets as it stands at this
                            // point, so the Create button's enabled state depends on whether
                            // MaximumNumberOfPresets came earlier in the parameter list.
                            UpdatePresets(nvp.Value);
                            break;

                        case "AddRemovePresetsSupported":
                            if (GuardedConvert.ToBoolean(nvp.Value))
                            {
                                m_buttonPresetCreate.Visible = true;
                                m_buttonPresetRemove.Visible = true;
                            }
                            break;
                    }
                }
            }

            // Rebuilt now that the available modes are known.
            InitPTSpeed();

            if (!m_useNamedPresets)
            {
                // Numbered presets appear as "1" to "N"; combo index i stands for preset i + 1,
                // which GoToSelectedPreset relies on. A maximum of 0 leaves the list empty with
                // nothing selected.
                for (int i = 1; i <= m_maximumNumberOfPresets; i++)
                {
                    m_comboBoxPreset.Items.Add(i.ToString());
                }
                if (m_comboBoxPreset.Items.Count > 0)
                {
                    m_comboBoxPreset.SelectedIndex = 0;
                }
            }

            m_init = false;
        }

        /// <summary>
        /// Rebuilds both speed lists for the current PTZMode and selects the item just below the
        /// middle. Absolute: pan 100..800 step 100 gives 8 items, index 8/2-1 = 3, "400"; tilt
        /// 100..400 gives 4 items, index 1, "200". Normalized: 10..100 gives 10 items, index 4,
        /// "50" for both. The previous m_init value is restored so this works both inside the
        /// constructor and from the radio handler.
        /// </summary>
        private void InitPTSpeed()
        {
            bool lastInit = m_init;
            m_init = true;

            int panMax = 0;
            int tiltMax = 0;
            int step = 0;

            switch (PTZMode)
            {
                case PTZModeEnum.Absolute:
                    panMax = 800;
                    tiltMax = 400;
                    step = 100;
                    break;

                case PTZModeEnum.Normalized:
                    panMax = 100;
                    tiltMax = 100;
                    step = 10;
                    break;
            }

            m_comboBoxPanSpeed.Items.Clear();
            for (int i = step; i <= panMax; i += step)
            {
                m_comboBoxPanSpeed.Items.Add(i.ToString());
            }
            m_comboBoxPanSpeed.SelectedIndex = m_comboBoxPanSpeed.Items.Count / 2 - 1;

            m_comboBoxTiltSpeed.Items.Clear();
            for (int i = step; i <= tiltMax; i += step)
            {
                m_comboBoxTiltSpeed.Items.Add(i.ToString());
            }
            m_comboBoxTiltSpeed.SelectedIndex = m_comboBoxTiltSpeed.Items.Count / 2 - 1;

            m_init = lastInit;
        }

        /// <summary>
        /// The speed combos are editable, so the text may be typed; empty, non-numeric or
        /// out-of-range text yields 0, which moves nothing.
        /// </summary>
        private int GetPanSpeed()
        {
            string panText = m_comboBoxPanSpeed.Text;
            if (panText.Length == 0)
            {
                return 0;
            }
            try
            {
                return Convert.ToInt32(panText);
            }
            catch
            {
                return 0;
            }
        }

        private int GetTiltSpeed()
        {
            string tiltText = m_comboBoxTiltSpeed.Text;
            if (tiltText.Length == 0)
            {
                return 0;
            }
            try
            {
                return Convert.ToInt32(tiltText);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Linear search of the controller's Parameters returning the first entry with that exact
        /// name, or null when the list is null or has no match.
        /// </summary>
        private Ixdalin.VideoSDK.Live.NameValuePair GetParametersItem(string name)
        {
            if (m_cameraController.Parameters == null)
                return null;
            foreach (Ixdalin.VideoSDK.Live.NameValuePair nvp in m_cameraController.Parameters)
            {
                if (nvp.Name == name)
                    return nvp;
            }
            return null;
        }

        /// <summary>
        /// Parses "name=tag" pairs separated by '|', e.g. "Home=1|Door=2" gives two entries whose
        /// tags "1" and "2" are later sent to GotoPreset or RemovePreset. A pair that does not
        /// split into exactly two parts, such as an empty piece or "a=b=c", is skipped.
        /// </summary>
        private void UpdatePresets(string presets)
        {
            string[] p = presets.Split("|".ToCharArray());
            if (p == null || p.Length == 0)
                return;

            m_comboBoxPreset.Items.Clear();
            int setSelectedIndex = 0;
            int index = 0;
            foreach (string npStr in p)
            {
                string[] np = npStr.Split("=".ToCharArray());
                if (np != null && np.Length == 2)
                {
                    m_comboBoxPreset.Items.Add(new ComboBoxItem(np[0], np[1]));

                    // index counts only accepted pairs, so it matches the combo position; if the
                    // last created name appears twice, the later one is selected, and with no
                    // match the first entry is selected.
                    if (np[0] == m_lastAddedPresetName)
                    {
                        setSelectedIndex = index;
                    }

                    index++;
                }
            }
            // Cleared so later refreshes fall back to selecting the first entry.
            m_lastAddedPresetName = "";

            bool lastInit = m_init;
            m_init = true;
            if (m_comboBoxPreset.Items.Count > 0)
            {
                m_comboBoxPreset.SelectedIndex = setSelectedIndex;
            }
            // Create stays possible only below the preset limit, e.g. 255 of 256; Set, Remove and
            // Go need at least one entry.
            m_buttonPresetCreate.Enabled = m_comboBoxPreset.Items.Count < m_maximumNumberOfPresets;
            m_buttonPresetSet.Enabled = m_buttonPresetRemove.Enabled = m_buttonPresetGoTo.Enabled = m_comboBoxPreset.Items.Count > 0;
            m_init = lastInit;
        }

        /// <summary>
        /// Shared wrapper for movement commands: does nothing without a controller and discards any
        /// exception the camera call throws, so a failing device call never leaves a mouse handler.
        /// </summary>
        private void PTZ(int pan, int tilt, int zoom, Ixdalin.VideoSDK.Live.PTZModeEnum mode = Ixdalin.VideoSDK.Live.PTZModeEnum.Absolute)
        {
            if (m_cameraController == null)
            {
                return;
            }

            try
            {
                m_cameraController.PTZ(pan, tilt, zoom, mode);
            }
            catch { }
        }

        private void Focus(int val)
        {
            if (m_cameraController == null)
            {
                return;
            }

            try
            {
                m_cameraController.Focus(val);
            }
            catch { }
        }

        private void Iris(int val)
        {
            if (m_cameraController == null)
            {
                return;
            }

            try
            {
                m_cameraController.Iris(val);
            }
            catch { }
        }

        /// <summary>
        /// Named presets go through the IPtzController by the selected entry's tag; numbered
        /// presets send SelectedIndex + 1, so index 0 becomes preset 1 and an empty selection (-1)
        /// becomes 0.
        /// </summary>
        private void GoToSelectedPreset()
        {
            if (m_init)
            {
                return;
            }

            if (m_cameraController == null)
            {
                return;
            }

            if (m_useNamedPresets)
            {
                if (m_ptzController != null && m_comboBoxPreset.SelectedItem != null)
                {
                    m_ptzController.GotoPreset(((ComboBoxItem)m_comboBoxPreset.SelectedItem).Tag.ToString());
                }
            }
            else
            {
                try
                {
                    m_cameraController.GotoPreset(m_comboBoxPreset.SelectedIndex + 1);
                }
                catch { }
            }
        }

        /// <summary>
        /// Reacts only to a changed "Presets" parameter, re-reading its current value from
        /// Parameters rather than from the event; other names are ignored.
        /// </summary>
        private void PTZController_parametersChanged(List<string> names)
        {
            if (m_closing || names.Count == 0 || m_cameraController.Parameters == null)
            {
                return;
            }

            foreach (string name in names)
            {
                Ixdalin.VideoSDK.Live.NameValuePair nvp = GetParametersItem(name);
                if (nvp == null)
                {
                    continue;
                }
                switch (nvp.Name)
                {
                    case "Presets":
                        UpdatePresets(nvp.Value);
                        break;
                }
            }
        }

        /// <summary>
        /// Detaching the handler stops the controller from calling into this form after it is gone.
        /// </summary>
        private void CameraControlDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            m_closing = true;
            if (m_ptzController != null)
            {
                m_ptzController.parametersChanged -= PTZController_parametersChanged;
                m_ptzController = null;
            }
        }

        private void m_buttonFocusFar_MouseDown(object sender, MouseEventArgs e)
        {
            // Focus uses -1 for far, +1 for near and 0 on release to stop.
            Focus(-1);
        }

        private void m_buttonFocusFar_MouseUp(object sender, MouseEventArgs e)
        {
            Focus(0);
        }

        private void m_buttonFocusNear_MouseDown(object sender, MouseEventArgs e)
        {
            Focus(1);
        }

        private void m_buttonFocusNear_MouseUp(object sender, MouseEventArgs e)
        {
            Focus(0);
        }

        private void m_buttonIrisOpen_MouseDown(object sender, MouseEventArgs e)
        {
            // Iris uses +1 to open, -1 to close and 0 on release.
            Iris(1);
        }

        private void m_buttonIrisOpen_MouseUp(object sender, MouseEventArgs e)
        {
            Iris(0);
        }

        private void m_buttonIrisClose_MouseDown(object sender, MouseEventArgs e)
        {
            Iris(-1);
        }

        private void m_buttonIrisClose_MouseUp(object sender, MouseEventArgs e)
        {
            Iris(0);
        }

        /// <summary>
        /// Offers either the names of the current entries or the numbers 1..N, then stores the
        /// preset at the chosen position + 1 as a number in both modes, and selects the same
        /// position in the combo with m_init raised so no go-to is triggered.
        /// </summary>
        private void m_buttonPresetSet_Click(object sender, EventArgs e)
        {
            List<string> options = new List<string>();
            if (m_useNamedPresets)
            {
                foreach (ComboBoxItem item in m_comboBoxPreset.Items)
                {
                    options.Add(item.Text);
                }
            }
            else
            {
                for (int i = 1; i <= m_maximumNumberOfPresets; i++)
                {
                    options.Add(i.ToString());
                }
            }
            ComboBoxDialog addScene = new ComboBoxDialog(options, tr("Set Scene"), "");
            addScene.TopMost = true;

            if (addScene.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    m_cameraController.SetPreset(addScene.SelectedIndex + 1);
                }
                catch { }
                m_init = true;
                m_comboBoxPreset.SelectedIndex = addScene.SelectedIndex;
                m_init = false;
            }
            addScene.Dispose();
        }

        private void m_buttonUp_MouseDown(object sender, MouseEventArgs e)
        {
            // Positive tilt moves up and negative moves down; positive pan moves right and
            // negative left. The speed comes from the combo and the mode from the radio buttons.
            PTZ(0, GetTiltSpeed(), 0, PTZMode);
        }

        private void m_buttonUp_MouseUp(object sender, MouseEventArgs e)
        {
            // Every release sends all zeros in Absolute mode to stop, whatever mode started the
            // movement.
            PTZ(0, 0, 0, PTZModeEnum.Absolute);
        }

        private void m_buttonRight_MouseDown(object sender, MouseEventArgs e)
        {
            PTZ(GetPanSpeed(), 0, 0, PTZMode);
        }

        private void m_buttonRight_MouseUp(object sender, MouseEventArgs e)
        {
            PTZ(0, 0, 0, PTZModeEnum.Absolute);
        }

        private void m_buttonDown_MouseDown(object sender, MouseEventArgs e)
        {
            PTZ(0, GetTiltSpeed() * -1, 0, PTZMode);
        }

        private void m_buttonDown_MouseUp(object sender, MouseEventArgs e)
        {
            PTZ(0, 0, 0, PTZModeEnum.Absolute);
        }

        private void m_buttonLeft_MouseDown(object sender, MouseEventArgs e)
        {
            PTZ(GetPanSpeed() * -1, 0, 0, PTZMode);
        }

        private void m_buttonLeft_MouseUp(object sender, MouseEventArgs e)
        {
            PTZ(0, 0, 0, PTZModeEnum.Absolute);
        }

        private void m_buttonZoomIn_MouseDown(object sender, MouseEventArgs e)
        {
            // Zoom ignores the mode radios and always uses a fixed normalized value of +50 in or
            // -50 out.
            PTZ(0, 0, 50, PTZModeEnum.Normalized);
        }

        private void m_buttonZoomIn_MouseUp(object sender, MouseEventArgs e)
        {
            PTZ(0, 0, 0, PTZModeEnum.Absolute);
        }

        private void m_buttonZoomOut_MouseDown(object sender, MouseEventArgs e)
        {
            PTZ(0, 0, -50, PTZModeEnum.Normalized);
        }

        private void m_buttonZoomOut_MouseUp(object sender, MouseEventArgs e)
        {
            PTZ(0, 0, 0, PTZModeEnum.Absolute);
        }

        /// <summary>
        /// Only the Normalized radio is wired, but both radios share a group box, so checking
        /// Absolute unchecks Normalized and fires this handler too.
        /// </summary>
        private void m_radioButtonPtzModeNormalized_CheckedChanged(object sender, EventArgs e)
        {
            if (m_init)
            {
                return;
            }
            InitPTSpeed();
        }

        /// <summary>
        /// Rejects a name equal, by exact case-sensitive comparison, to an existing entry. The
        /// combo is not edited here; the new entry appears only when the next "Presets" update runs
        /// UpdatePresets, which then selects it via m_lastAddedPresetName.
        /// </summary>
        private void m_buttonPresetCreate_Click(object sender, EventArgs e)
        {
            if (m_ptzController == null)
            {
                return;
            }
            using (StringInputDialog stringInputDialog = new StringInputDialog("", tr("Name"), tr("Create Preset")))
            {
                stringInputDialog.TopMost = true;
                stringInputDialog.ValueMaxLength = 30;
                stringInputDialog.DisableOkButtonOnEmptyValue = true;
                if (stringInputDialog.ShowDialog() == DialogResult.OK)
                {
                    foreach (ComboBoxItem item in m_comboBoxPreset.Items)
                    {
                        if (stringInputDialog.Value == item.Text)
                        {
                            TopMostMessageBox.Show("Name already exists", "Create Preset", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            return;
                        }
                    }
                    m_ptzController.SetPreset(null, stringInputDialog.Value);
                    m_lastAddedPresetName = stringInputDialog.Value;
                }
            }
        }

        /// <summary>
        /// Asks for confirmation and removes the selected entry by its tag; as with Create, the
        /// list changes only through a later "Presets" update.
        /// </summary>
        private void m_buttonPresetRemove_Click(object sender, EventArgs e)
        {
            if (m_ptzController == null)
            {
                return;
            }
            if (m_comboBoxPreset.SelectedItem != null)
            {
                if (TopMostMessageBox.Show(tr("Do you really want to delete the selected preset?"), tr("Question"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    m_ptzController.RemovePreset(((ComboBoxItem)m_comboBoxPreset.SelectedItem).Tag.ToString());
                }
            }
        }

        private void m_buttonPresetGoTo_Click(object sender, EventArgs e)
        {
            GoToSelectedPreset();
        }

        /// <summary>
        /// Releases designer-created components before the base form disposes its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Stacks the groups in one table column: pan/tilt, zoom, focus, iris, presets. Create and
        /// Remove start hidden until the constructor sees AddRemovePresetsSupported, and the preset
        /// group's "Scene" caption is replaced by the translated text in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CameraControlDialog));
            this.m_groupBoxFocus = new System.Windows.Forms.GroupBox();
            this.m_buttonFocusNear = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_buttonFocusFar = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_groupBoxIris = new System.Windows.Forms.GroupBox();
            this.m_buttonIrisClose = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_buttonIrisOpen = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_groupBoxPreset = new System.Windows.Forms.GroupBox();
            this.m_buttonPresetGoTo = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_buttonPresetRemove = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_buttonPresetCreate = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_buttonPresetSet = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_comboBoxPreset = new System.Windows.Forms.ComboBox();
            this.m_groupBoxPanTilt = new System.Windows.Forms.GroupBox();
            this.m_radioButtonPtzModeAbsolute = new System.Windows.Forms.RadioButton();
            this.m_radioButtonPtzModeNormalized = new System.Windows.Forms.RadioButton();
            this.m_labelTiltSpeed = new System.Windows.Forms.Label();
            this.m_comboBoxTiltSpeed = new System.Windows.Forms.ComboBox();
            this.m_labelPanSpeed = new System.Windows.Forms.Label();
            this.m_comboBoxPanSpeed = new System.Windows.Forms.ComboBox();
            this.m_buttonLeft = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_buttonDown = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_buttonRight = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_buttonUp = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_groupBoxZoom = new System.Windows.Forms.GroupBox();
            this.m_buttonZoomOut = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_buttonZoomIn = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_groupBoxFocus.SuspendLayout();
            this.m_groupBoxIris.SuspendLayout();
            this.m_groupBoxPreset.SuspendLayout();
            this.m_groupBoxPanTilt.SuspendLayout();
            this.m_groupBoxZoom.SuspendLayout();
            this.m_tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_groupBoxFocus
            // 
            this.m_groupBoxFocus.Controls.Add(this.m_buttonFocusNear);
            this.m_groupBoxFocus.Controls.Add(this.m_buttonFocusFar);
            this.m_groupBoxFocus.Location = new System.Drawing.Point(3, 233);
            this.m_groupBoxFocus.Name = "m_groupBoxFocus";
            this.m_groupBoxFocus.Size = new System.Drawing.Size(252, 54);
            this.m_groupBoxFocus.TabIndex = 0;
            this.m_groupBoxFocus.TabStop = false;
            this.m_groupBoxFocus.Text = "Focus";
            // 
            // m_buttonFocusNear
            // 
            this.m_buttonFocusNear.Location = new System.Drawing.Point(87, 19);
            this.m_buttonFocusNear.Name = "m_buttonFocusNear";
            this.m_buttonFocusNear.Size = new System.Drawing.Size(75, 23);
            this.m_buttonFocusNear.TabIndex = 1;
            this.m_buttonFocusNear.Text = "Near";
            this.m_buttonFocusNear.UseVisualStyleBackColor = true;
            this.m_buttonFocusNear.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_buttonFocusNear_MouseDown);
            this.m_buttonFocusNear.MouseUp += new System.Windows.Forms.MouseEventHandler(this.m_buttonFocusNear_MouseUp);
            // 
            // m_buttonFocusFar
            // 
            this.m_buttonFocusFar.Location = new System.Drawing.Point(6, 19);
            this.m_buttonFocusFar.Name = "m_buttonFocusFar";
            this.m_buttonFocusFar.Size = new System.Drawing.Size(75, 23);
            this.m_buttonFocusFar.TabIndex = 0;
            this.m_buttonFocusFar.Text = "Far";
            this.m_buttonFocusFar.UseVisualStyleBackColor = true;
            this.m_buttonFocusFar.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_buttonFocusFar_MouseDown);
            this.m_buttonFocusFar.MouseUp += new System.Windows.Forms.MouseEventHandler(this.m_buttonFocusFar_MouseUp);
            // 
            // m_groupBoxIris
            // 
            this.m_groupBoxIris.Controls.Add(this.m_buttonIrisClose);
            this.m_groupBoxIris.Controls.Add(this.m_buttonIrisOpen);
            this.m_groupBoxIris.Location = new System.Drawing.Point(3, 293);
            this.m_groupBoxIris.Name = "m_groupBoxIris";
            this.m_groupBoxIris.Size = new System.Drawing.Size(250, 53);
            this.m_groupBoxIris.TabIndex = 1;
            this.m_groupBoxIris.TabStop = false;
            this.m_groupBoxIris.Text = "Iris";
            // 
            // m_buttonIrisClose
            // 
            this.m_buttonIrisClose.Location = new System.Drawing.Point(87, 19);
            this.m_buttonIrisClose.Name = "m_buttonIrisClose";
            this.m_buttonIrisClose.Size = new System.Drawing.Size(75, 23);
            this.m_buttonIrisClose.TabIndex = 1;
            this.m_buttonIrisClose.Text = "Close";
            this.m_buttonIrisClose.UseVisualStyleBackColor = true;
            this.m_buttonIrisClose.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_buttonIrisClose_MouseDown);
            this.m_buttonIrisClose.MouseUp += new System.Windows.Forms.MouseEventHandler(this.m_buttonIrisClose_MouseUp);
            // 
            // m_buttonIrisOpen
            // 
            this.m_buttonIrisOpen.Location = new System.Drawing.Point(6, 19);
            this.m_buttonIrisOpen.Name = "m_buttonIrisOpen";
            this.m_buttonIrisOpen.Size = new System.Drawing.Size(75, 23);
            this.m_buttonIrisOpen.TabIndex = 0;
            this.m_buttonIrisOpen.Text = "Open";
            this.m_buttonIrisOpen.UseVisualStyleBackColor = true;
            this.m_buttonIrisOpen.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_buttonIrisOpen_MouseDown);
            this.m_buttonIrisOpen.MouseUp += new System.Windows.Forms.MouseEventHandler(this.m_buttonIrisOpen_MouseUp);
            // 
            // m_groupBoxPreset
            // 
            this.m_groupBoxPreset.Controls.Add(this.m_buttonPresetGoTo);
            this.m_groupBoxPreset.Controls.Add(this.m_buttonPresetRemove);
            this.m_groupBoxPreset.Controls.Add(this.m_buttonPresetCreate);
            this.m_groupBoxPreset.Controls.Add(this.m_buttonPresetSet);
            this.m_groupBoxPreset.Controls.Add(this.m_comboBoxPreset);
            this.m_groupBoxPreset.Location = new System.Drawing.Point(3, 352);
            this.m_groupBoxPreset.Name = "m_groupBoxPreset";
            this.m_groupBoxPreset.Size = new System.Drawing.Size(252, 76);
            this.m_groupBoxPreset.TabIndex = 3;
            this.m_groupBoxPreset.TabStop = false;
            this.m_groupBoxPreset.Text = "Scene";
            // 
            // m_buttonPresetGoTo
            // 
            this.m_buttonPresetGoTo.Location = new System.Drawing.Point(196, 17);
            this.m_buttonPresetGoTo.Name = "m_buttonPresetGoTo";
            this.m_buttonPresetGoTo.Size = new System.Drawing.Size(46, 23);
            this.m_buttonPresetGoTo.TabIndex = 4;
            this.m_buttonPresetGoTo.Text = "Go";
            this.m_buttonPresetGoTo.UseVisualStyleBackColor = true;
            this.m_buttonPresetGoTo.Click += new System.EventHandler(this.m_buttonPresetGoTo_Click);
            // 
            // m_buttonPresetRemove
            // 
            this.m_buttonPresetRemove.Location = new System.Drawing.Point(167, 46);
            this.m_buttonPresetRemove.Name = "m_buttonPresetRemove";
            this.m_buttonPresetRemove.Size = new System.Drawing.Size(75, 23);
            this.m_buttonPresetRemove.TabIndex = 3;
            this.m_buttonPresetRemove.Text = "Remove";
            this.m_buttonPresetRemove.UseVisualStyleBackColor = true;
            this.m_buttonPresetRemove.Visible = false;
            this.m_buttonPresetRemove.Click += new System.EventHandler(this.m_buttonPresetRemove_Click);
            // 
            // m_buttonPresetCreate
            // 
            this.m_buttonPresetCreate.Location = new System.Drawing.Point(86, 46);
            this.m_buttonPresetCreate.Name = "m_buttonPresetCreate";
            this.m_buttonPresetCreate.Size = new System.Drawing.Size(75, 23);
            this.m_buttonPresetCreate.TabIndex = 2;
            this.m_buttonPresetCreate.Text = "Create...";
            this.m_buttonPresetCreate.UseVisualStyleBackColor = true;
            this.m_buttonPresetCreate.Visible = false;
            this.m_buttonPresetCreate.Click += new System.EventHandler(this.m_buttonPresetCreate_Click);
            // 
            // m_buttonPresetSet
            // 
            this.m_buttonPresetSet.Location = new System.Drawing.Point(6, 46);
            this.m_buttonPresetSet.Name = "m_buttonPresetSet";
            this.m_buttonPresetSet.Size = new System.Drawing.Size(75, 23);
            this.m_buttonPresetSet.TabIndex = 1;
            this.m_buttonPresetSet.Text = "Set...";
            this.m_buttonPresetSet.UseVisualStyleBackColor = true;
            this.m_buttonPresetSet.Click += new System.EventHandler(this.m_buttonPresetSet_Click);
            // 
            // m_comboBoxPreset
            // 
            this.m_comboBoxPreset.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboBoxPreset.FormattingEnabled = true;
            this.m_comboBoxPreset.Location = new System.Drawing.Point(6, 19);
            this.m_comboBoxPreset.Name = "m_comboBoxPreset";
            this.m_comboBoxPreset.Size = new System.Drawing.Size(184, 21);
            this.m_comboBoxPreset.TabIndex = 0;
            // 
            // m_groupBoxPanTilt
            // 
            this.m_groupBoxPanTilt.Controls.Add(this.m_radioButtonPtzModeAbsolute);
            this.m_groupBoxPanTilt.Controls.Add(this.m_radioButtonPtzModeNormalized);
            this.m_groupBoxPanTilt.Controls.Add(this.m_labelTiltSpeed);
            this.m_groupBoxPanTilt.Controls.Add(this.m_comboBoxTiltSpeed);
            this.m_groupBoxPanTilt.Controls.Add(this.m_labelPanSpeed);
            this.m_groupBoxPanTilt.Controls.Add(this.m_comboBoxPanSpeed);
            this.m_groupBoxPanTilt.Controls.Add(this.m_buttonLeft);
            this.m_groupBoxPanTilt.Controls.Add(this.m_buttonDown);
            this.m_groupBoxPanTilt.Controls.Add(this.m_buttonRight);
            this.m_groupBoxPanTilt.Controls.Add(this.m_buttonUp);
            this.m_groupBoxPanTilt.Location = new System.Drawing.Point(3, 3);
            this.m_groupBoxPanTilt.Name = "m_groupBoxPanTilt";
            this.m_groupBoxPanTilt.Size = new System.Drawing.Size(252, 168);
            this.m_groupBoxPanTilt.TabIndex = 0;
            this.m_groupBoxPanTilt.TabStop = false;
            this.m_groupBoxPanTilt.Text = "Pan/tilt";
            // 
            // m_radioButtonPtzModeAbsolute
            // 
            this.m_radioButtonPtzModeAbsolute.AutoSize = true;
            this.m_radioButtonPtzModeAbsolute.Location = new System.Drawing.Point(145, 139);
            this.m_radioButtonPtzModeAbsolute.Name = "m_radioButtonPtzModeAbsolute";
            this.m_radioButtonPtzModeAbsolute.Size = new System.Drawing.Size(66, 17);
            this.m_radioButtonPtzModeAbsolute.TabIndex = 9;
            this.m_radioButtonPtzModeAbsolute.Text = "Absolute";
            this.m_radioButtonPtzModeAbsolute.UseVisualStyleBackColor = true;
            // 
            // m_radioButtonPtzModeNormalized
            // 
            this.m_radioButtonPtzModeNormalized.AutoSize = true;
            this.m_radioButtonPtzModeNormalized.Checked = true;
            this.m_radioButtonPtzModeNormalized.Location = new System.Drawing.Point(9, 139);
            this.m_radioButtonPtzModeNormalized.Name = "m_radioButtonPtzModeNormalized";
            this.m_radioButtonPtzModeNormalized.Size = new System.Drawing.Size(77, 17);
            this.m_radioButtonPtzModeNormalized.TabIndex = 8;
            this.m_radioButtonPtzModeNormalized.TabStop = true;
            this.m_radioButtonPtzModeNormalized.Text = "Normalized";
            this.m_radioButtonPtzModeNormalized.UseVisualStyleBackColor = true;
            this.m_radioButtonPtzModeNormalized.CheckedChanged += new System.EventHandler(this.m_radioButtonPtzModeNormalized_CheckedChanged);
            // 
            // m_labelTiltSpeed
            // 
            this.m_labelTiltSpeed.AutoSize = true;
            this.m_labelTiltSpeed.Location = new System.Drawing.Point(9, 74);
            this.m_labelTiltSpeed.Name = "m_labelTiltSpeed";
            this.m_labelTiltSpeed.Size = new System.Drawing.Size(53, 13);
            this.m_labelTiltSpeed.TabIndex = 7;
            this.m_labelTiltSpeed.Text = "Tilt speed";
            // 
            // m_comboBoxTiltSpeed
            // 
            this.m_comboBoxTiltSpeed.FormattingEnabled = true;
            this.m_comboBoxTiltSpeed.Location = new System.Drawing.Point(9, 92);
            this.m_comboBoxTiltSpeed.Name = "m_comboBoxTiltSpeed";
            this.m_comboBoxTiltSpeed.Size = new System.Drawing.Size(100, 21);
            this.m_comboBoxTiltSpeed.TabIndex = 6;
            // 
            // m_labelPanSpeed
            // 
            this.m_labelPanSpeed.AutoSize = true;
            this.m_labelPanSpeed.Location = new System.Drawing.Point(9, 23);
            this.m_labelPanSpeed.Name = "m_labelPanSpeed";
            this.m_labelPanSpeed.Size = new System.Drawing.Size(58, 13);
            this.m_labelPanSpeed.TabIndex = 5;
            this.m_labelPanSpeed.Text = "Pan speed";
            // 
            // m_comboBoxPanSpeed
            // 
            this.m_comboBoxPanSpeed.FormattingEnabled = true;
            this.m_comboBoxPanSpeed.Location = new System.Drawing.Point(9, 41);
            this.m_comboBoxPanSpeed.Name = "m_comboBoxPanSpeed";
            this.m_comboBoxPanSpeed.Size = new System.Drawing.Size(100, 21);
            this.m_comboBoxPanSpeed.TabIndex = 4;
            // 
            // m_buttonLeft
            // 
            this.m_buttonLeft.Image = ((System.Drawing.Image)(resources.GetObject("m_buttonLeft.Image")));
            this.m_buttonLeft.Location = new System.Drawing.Point(151, 50);
            this.m_buttonLeft.Name = "m_buttonLeft";
            this.m_buttonLeft.Size = new System.Drawing.Size(30, 30);
            this.m_buttonLeft.TabIndex = 3;
            this.m_buttonLeft.UseVisualStyleBackColor = true;
            this.m_buttonLeft.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_buttonLeft_MouseDown);
            this.m_buttonLeft.MouseUp += new System.Windows.Forms.MouseEventHandler(this.m_buttonLeft_MouseUp);
            // 
            // m_buttonDown
            // 
            this.m_buttonDown.Image = ((System.Drawing.Image)(resources.GetObject("m_buttonDown.Image")));
            this.m_buttonDown.Location = new System.Drawing.Point(181, 81);
            this.m_buttonDown.Name = "m_buttonDown";
            this.m_buttonDown.Size = new System.Drawing.Size(30, 30);
            this.m_buttonDown.TabIndex = 2;
            this.m_buttonDown.UseVisualStyleBackColor = true;
            this.m_buttonDown.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_buttonDown_MouseDown);
            this.m_buttonDown.MouseUp += new System.Windows.Forms.MouseEventHandler(this.m_buttonDown_MouseUp);
            // 
            // m_buttonRight
            // 
            this.m_buttonRight.Image = ((System.Drawing.Image)(resources.GetObject("m_buttonRight.Image")));
            this.m_buttonRight.Location = new System.Drawing.Point(212, 50);
            this.m_buttonRight.Name = "m_buttonRight";
            this.m_buttonRight.Size = new System.Drawing.Size(30, 30);
            this.m_buttonRight.TabIndex = 1;
            this.m_buttonRight.UseVisualStyleBackColor = true;
            this.m_buttonRight.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_buttonRight_MouseDown);
            this.m_buttonRight.MouseUp += new System.Windows.Forms.MouseEventHandler(this.m_buttonRight_MouseUp);
            // 
            // m_buttonUp
            // 
            this.m_buttonUp.Image = ((System.Drawing.Image)(resources.GetObject("m_buttonUp.Image")));
            this.m_buttonUp.Location = new System.Drawing.Point(181, 19);
            this.m_buttonUp.Name = "m_buttonUp";
            this.m_buttonUp.Size = new System.Drawing.Size(30, 30);
            this.m_buttonUp.TabIndex = 0;
            this.m_buttonUp.UseVisualStyleBackColor = true;
            this.m_buttonUp.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_buttonUp_MouseDown);
            this.m_buttonUp.MouseUp += new System.Windows.Forms.MouseEventHandler(this.m_buttonUp_MouseUp);
            // 
            // m_groupBoxZoom
            // 
            this.m_groupBoxZoom.Controls.Add(this.m_buttonZoomOut);
            this.m_groupBoxZoom.Controls.Add(this.m_buttonZoomIn);
            this.m_groupBoxZoom.Location = new System.Drawing.Point(3, 177);
            this.m_groupBoxZoom.Name = "m_groupBoxZoom";
            this.m_groupBoxZoom.Size = new System.Drawing.Size(252, 50);
            this.m_groupBoxZoom.TabIndex = 4;
            this.m_groupBoxZoom.TabStop = false;
            this.m_groupBoxZoom.Text = "Zoom";
            // 
            // m_buttonZoomOut
            // 
            this.m_buttonZoomOut.Location = new System.Drawing.Point(90, 19);
            this.m_buttonZoomOut.Name = "m_buttonZoomOut";
            this.m_buttonZoomOut.Size = new System.Drawing.Size(75, 23);
            this.m_buttonZoomOut.TabIndex = 1;
            this.m_buttonZoomOut.Text = "Out";
            this.m_buttonZoomOut.UseVisualStyleBackColor = true;
            this.m_buttonZoomOut.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_buttonZoomOut_MouseDown);
            this.m_buttonZoomOut.MouseUp += new System.Windows.Forms.MouseEventHandler(this.m_buttonZoomOut_MouseUp);
            // 
            // m_buttonZoomIn
            // 
            this.m_buttonZoomIn.Location = new System.Drawing.Point(9, 19);
            this.m_buttonZoomIn.Name = "m_buttonZoomIn";
            this.m_buttonZoomIn.Size = new System.Drawing.Size(75, 23);
            this.m_buttonZoomIn.TabIndex = 0;
            this.m_buttonZoomIn.Text = "In";
            this.m_buttonZoomIn.UseVisualStyleBackColor = true;
            this.m_buttonZoomIn.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_buttonZoomIn_MouseDown);
            this.m_buttonZoomIn.MouseUp += new System.Windows.Forms.MouseEventHandler(this.m_buttonZoomIn_MouseUp);
            // 
            // m_tableLayoutPanel
            // 
            this.m_tableLayoutPanel.AutoSize = true;
            this.m_tableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_tableLayoutPanel.ColumnCount = 1;
            this.m_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tableLayoutPanel.Controls.Add(this.m_groupBoxPanTilt, 0, 0);
            this.m_tableLayoutPanel.Controls.Add(this.m_groupBoxPreset, 0, 4);
            this.m_tableLayoutPanel.Controls.Add(this.m_groupBoxZoom, 0, 1);
            this.m_tableLayoutPanel.Controls.Add(this.m_groupBoxIris, 0, 3);
            this.m_tableLayoutPanel.Controls.Add(this.m_groupBoxFocus, 0, 2);
            this.m_tableLayoutPanel.Location = new System.Drawing.Point(3, 8);
            this.m_tableLayoutPanel.Name = "m_tableLayoutPanel";
            this.m_tableLayoutPanel.RowCount = 5;
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanel.Size = new System.Drawing.Size(258, 431);
            this.m_tableLayoutPanel.TabIndex = 5;
            // 
            // CameraControlDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(271, 441);
            this.Controls.Add(this.m_tableLayoutPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "CameraControlDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Camera Control";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CameraControlDialog_FormClosing);
            this.m_groupBoxFocus.ResumeLayout(false);
            this.m_groupBoxIris.ResumeLayout(false);
            this.m_groupBoxPreset.ResumeLayout(false);
            this.m_groupBoxPanTilt.ResumeLayout(false);
            this.m_groupBoxPanTilt.PerformLayout();
            this.m_groupBoxZoom.ResumeLayout(false);
            this.m_tableLayoutPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
