/*
 * Hosts the settings page for one device input's privacy masks: a grid of WinForms controls plus a
 * GridBoxEditor drawn over a device snapshot. User events are forwarded to PrivacyMasksPageLogic,
 * which in turn drives the page through the accessor methods that look controls up by
 * PageElements. Snapshots come in a self-repeating chain: ControlTimer(true) starts a request, and
 * each received image or load error starts the next. The chain stops whenever OnImageReceived
 * returns early, when the flag is off, when no device is known or when a restriction applies, and
 * only ControlTimer(true) starts it again.
 */
using Ixdalin.VideoSDK.GCALib;
using Britetec.Controls;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using CheckBox = System.Windows.Forms.CheckBox;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
	/// <summary>
	/// A generic control that allows (partly) dynamic layout
	/// </summary>
	public class PrivacyMasksPage : UserControl, IPrivacyMasksPage
	{
        /// <summary>
        /// Its error and imageReceived callbacks each call LoadImg again, which keeps the snapshot
        /// chain running.
        /// </summary>
        private WebImageLoader m_imageLoader = null;
        private GridBoxEditor m_gridBoxEditor = null;
        /// <summary>
        /// Holds eight boxes at zero-based indexes 0 to 7; an entry stays null until InitCheckBox
        /// creates it.
        /// </summary>
        private CheckBox[] m_checkBoxAM = new CheckBox[8];
        /// <summary>
        /// Lets the accessors reach controls by element. AMCheckBox maps to null because its boxes
        /// live in m_checkBoxAM and are reached by index instead.
        /// </summary>
        private Dictionary<PageElements, Control> m_controls = new Dictionary<PageElements, Control>();
        /// <summary>
        /// Not a timer but the flag that gates the snapshot chain; LoadImg and OnImageReceived both
        /// stop when it is false.
        /// </summary>
        private bool m_snapshotTimer = false;
        /// <summary>
        /// Supplies SharedValues.Device, which is read for each snapshot request and for the live
        /// video dialog.
        /// </summary>
        IPrivacyMaskDynControl m_privacyMaskLogic = null;
        public PrivacyMasksPageLogic Logic { get; }

        public ComboBox MaskSelector { get { return m_comboBoxPrivacyMask; } }

        public IGridBox GridBox { get { return m_gridBoxEditor; } }

        public PrivacyMasksPage(IPrivacyMaskDynControl logic, int id)
		{
            InitializeComponent();

            // Layout is suspended so that adding the grid editor and setting the texts do not
            // trigger a relayout after each step.
            m_tableLayoutPanel.SuspendLayout();
            m_panelPrivacyMask.SuspendLayout();
            m_tableLayoutPanelButtons.SuspendLayout();
            this.SuspendLayout();

            m_controls.Add(PageElements.AMCheckBox, null);
            m_controls.Add(PageElements.IVABehindMasksLabel, m_labelIVABehindMasks);
            m_controls.Add(PageElements.IVABehindMasksCheckBox, m_checkBoxIVABehindMasks);
            m_controls.Add(PageElements.ZoomThresholdCheckBox, m_checkBoxZoomThreshold);
            m_controls.Add(PageElements.PrivacyMaskCheckBox, m_checkBoxPrivacyMaskEnabled);
            m_controls.Add(PageElements.HideMasksCheckBox, m_checkBoxHideMasks);
            m_controls.Add(PageElements.LiveVideoButton, m_buttonViewLiveVideo);
            m_controls.Add(PageElements.ClearAllButton, m_buttonClearAll);
            m_controls.Add(PageElements.PrivacyMaskComboBox, m_comboBoxPrivacyMask);
            m_controls.Add(PageElements.PatternItemsComboBox, m_comboBoxPattern);
            m_controls.Add(PageElements.ActiveMasksLabel, m_labelActiveMasks);
            m_controls.Add(PageElements.ActiveMasksPanel, m_panelActiveMasks);
            m_controls.Add(PageElements.ZoomThresholdLabel, m_labelZoomThreshold);
            m_controls.Add(PageElements.HideMasksLabel, m_labelHideMasks);
            m_controls.Add(PageElements.PrivacyMaskLabel, m_labelPrivacyMask);
            m_controls.Add(PageElements.PrivacyMaskPanel, m_panelPrivacyMask);

            m_privacyMaskLogic = logic;
            // Logic is created before the grid editor and image loader exist, so GridBox returns
            // null until those lines below have run.
            Logic = new PrivacyMasksPageLogic(this, logic, id);

            m_labelHideMasks.Text = PrivacyMasksPageLogic.tr("Disable masks");
            m_labelIVABehindMasks.Text = PrivacyMasksPageLogic.tr("IVA behind masks");
            m_labelPattern.Text = PrivacyMasksPageLogic.tr("Pattern");
            m_labelActiveMasks.Text = PrivacyMasksPageLogic.tr("Active masks");
            m_labelZoomThreshold.Text = PrivacyMasksPageLogic.tr("Zoom threshold");
            m_checkBoxPrivacyMaskEnabled.Text = PrivacyMasksPageLogic.tr("Enabled");
            m_labelPrivacyMask.Text = PrivacyMasksPageLogic.tr("Privacy mask");

            // Height is width divided by 4/3, giving a 4:3 box; a width of 520 gives 390.
            // OnImageReceived later replaces this with the snapshot's own ratio.
            m_gridBoxEditor = new GridBoxEditor();
            m_gridBoxEditor.Location = new Point(WinUtil.REM_0_5, m_tableLayoutPanel.Bottom + WinUtil.REM_1);
            int width = Width - WinUtil.REM_1;
            m_gridBoxEditor.Size = new Size(width, (int)((float)width / (4f / 3f)));
            m_gridBoxEditor.areaChanged += new GridBoxEditor.AreaChanged(m_gridBoxEditor_areaChanged);
            Controls.Add(m_gridBoxEditor);

            m_imageLoader = new WebImageLoader(this);
            m_imageLoader.Timeout = 1000;
            m_imageLoader.error = m_imageLoader_error;
            m_imageLoader.imageReceived = OnImageReceived;

            m_tableLayoutPanel.ResumeLayout(true);
            m_panelPrivacyMask.ResumeLayout(true);
            m_tableLayoutPanelButtons.ResumeLayout(true);
            this.ResumeLayout(true);
        }

        /// <summary>
        /// A failed load starts the next request at once, with no delay in this method, so the
        /// chain survives errors as long as LoadImg's conditions hold.
        /// </summary>
        private void m_imageLoader_error(object sender, string message)
        {
            LoadImg();
        }

        /// <summary>
        /// Expects an index from 0 to 7. Text and Tag hold the one-based number, so index 0 shows
        /// "1" and reports 1 to Logic. The box stays hidden until SetCheckBoxAMVisible. Calling it
        /// again for the same index adds a new box; the earlier one remains in the panel but is no
        /// longer reachable through the array.
        /// </summary>
        public void InitCheckBox(int index, int xpos)
        {
            m_checkBoxAM[index] = new CheckBox();
            m_checkBoxAM[index].AutoSize = true;
            m_checkBoxAM[index].Location = new Point(xpos, 2);
            m_checkBoxAM[index].Name = "m_checkBoxAM" + (index + 1);
            m_checkBoxAM[index].Size = new Size(32, 17);
            m_checkBoxAM[index].TabIndex = index + 3;
            m_checkBoxAM[index].Text = (index + 1).ToString();
            m_checkBoxAM[index].UseVisualStyleBackColor = true;
            m_checkBoxAM[index].Tag = index + 1;
            m_checkBoxAM[index].Visible = false;
            m_checkBoxAM[index].CheckedChanged += m_checkBoxAM_CheckedChanged;
            m_panelActiveMasks.Controls.Add(m_checkBoxAM[index]);
        }

        /// <summary>
        /// Elements missing from the map are ignored.
        /// </summary>
        public void SetControlVisible(PageElements element, bool visible)
        {
            if (m_controls.ContainsKey(element))
            {
                m_controls[element].Visible = visible;
            }
        }

        /// <summary>
        /// Returns -1 when the element is missing or is not a ComboBox, which tells that case apart
        /// from an empty list (0).
        /// </summary>
        public int GetItemCountForComboBox(PageElements element)
        {
            int itemCount = -1;
            if (m_controls.ContainsKey(element) && m_controls[element] is ComboBox)
            {
                itemCount = (m_controls[element] as ComboBox).Items.Count;
            }
            return itemCount;
        }

        /// <summary>
        /// Items are stored as ComboBoxItem with text and ID, which SelectComboBoxItemById and the
        /// ID getters cast back to.
        /// </summary>
        public void AddItemToComboBox(PageElements element, string strVal, int index)
        {
            if (m_controls.ContainsKey(element) && m_controls[element] is ComboBox)
            {
                (m_controls[element] as ComboBox).Items.Add(new ComboBoxItem(strVal, index));
            }
        }

        /// <summary>
        /// Hands the list to the PrivacyMaskComboBox, which the constructor registers under this
        /// key.
        /// </summary>
        public void SetDefinedMasks(List<int> masks)
        {
            if (m_controls.ContainsKey(PageElements.PrivacyMaskComboBox))
            {
                PrivacyMaskComboBox control = m_controls[PageElements.PrivacyMaskComboBox] as PrivacyMaskComboBox;
                control.ValidIndexes = masks;
            }
        }

        /// <summary>
        /// Returns -1 for a missing or non-ComboBox element, and also when the ComboBox has no
        /// selection.
        /// </summary>
        public int GetSelectedIndexForComboBox(PageElements element)
        {
            int selectedIndex = -1;
            if (m_controls.ContainsKey(element) && m_controls[element] is ComboBox)
            {
                selectedIndex = (m_controls[element] as ComboBox).SelectedIndex;
            }
            return selectedIndex;
        }

        public void SetSelectedIndexForComboBox(PageElements element, int selectedIndex)
        {
            if (m_controls.ContainsKey(element) && m_controls[element] is ComboBox)
            {
                (m_controls[element] as ComboBox).SelectedIndex = selectedIndex;
            }
        }

        public void SetControlEnabled(PageElements element, bool enabled)
        {
            if (m_controls.ContainsKey(element))
            {
                m_controls[element].Enabled = enabled;
            }
        }

        /// <summary>
        /// The index must already have been set up by InitCheckBox.
        /// </summary>
        public void SetCheckBoxAMVisible(int index, bool visible)
        {
            m_checkBoxAM[index].Visible = visible;
        }

        /// <summary>
        /// For AMCheckBox, additionalDesc is the zero-based array index; the map lookup then fails
        /// on the null entry, so only the array box changes. Changing Checked raises
        /// CheckedChanged, which forwards the change to Logic.
        /// </summary>
        public void SetCheckBoxChecked(PageElements element, bool isChecked, int additionalDesc)
        {
            if (element == PageElements.AMCheckBox)
            {
                m_checkBoxAM[additionalDesc].Checked = isChecked;
            }
            if (m_controls.ContainsKey(element) && m_controls[element] is CheckBox)
            {
                (m_controls[element] as CheckBox).Checked = isChecked;
            }
        }

        /// <summary>
        /// Unknown or non-CheckBox elements read as false; for AMCheckBox, additionalDesc is the
        /// zero-based index.
        /// </summary>
        public bool GetCheckBoxChecked(PageElements element, int additionalDesc)
        {
            if (element == PageElements.AMCheckBox)
            {
                return m_checkBoxAM[additionalDesc].Checked;
            }
            return (m_controls.ContainsKey(element) && m_controls[element] is CheckBox && (m_controls[element] as CheckBox).Checked);
        }

        /// <summary>
        /// A match is selected in the combo box of the searched element.
        /// </summary>
        public void SelectComboBoxItemById(PageElements element, int id)
        {
            // Scans the items in order and selects the first one whose ID matches; with no match
            // the selection stays as it was.
            if (m_controls.ContainsKey(element) && m_controls[element] is ComboBox)
            {
                foreach (ComboBoxItem item in (m_controls[element] as ComboBox).Items)
                {
                    if (id == item.ID)
                    {
                        (m_controls[element] as ComboBox).SelectedItem = item;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns -1 when nothing is selected, so callers must handle that value.
        /// </summary>
        public int GetIdOfSelectesComboBoxItem(PageElements element)
        {
            int id = -1;
            if (m_controls.ContainsKey(element) && m_controls[element] is ComboBox && (m_controls[element] as ComboBox).SelectedItem != null)
            {
                id = ((ComboBoxItem)(m_controls[element] as ComboBox).SelectedItem).ID;
            }
            return id;
        }

        /// <summary>
        /// Reads the ID of the item at index, not of the selected one, but returns -1 whenever
        /// nothing is selected. An index outside the list throws from Items.
        /// </summary>
        public int GetIdOfSelectesComboBoxItem(PageElements element, int index)
        {
            int id = -1;
            if (m_controls.ContainsKey(element) && m_controls[element] is ComboBox && (m_controls[element] as ComboBox).SelectedItem != null)
            {
                id = ((ComboBoxItem)(m_controls[element] as ComboBox).Items[index]).ID;
            }
            return id;
        }

        /// <summary>
        /// Turning the flag on starts the snapshot chain and drops the loads of an earlier start,
        /// so one chain runs however often the page is activated. Turning it off does not cancel a
        /// pending load; its result is dropped in OnImageReceived.
        /// </summary>
        public void ControlTimer(bool active)
        {
            m_snapshotTimer = active;
            if (active)
            {
                m_imageLoader.Stop();
                LoadImg();
            }
        }

        /// <summary>
        /// Forces the table height to 10 and puts the editor 10 pixels below the table's bottom.
        /// </summary>
        public void ResizePanels()
        {
            m_tableLayoutPanel.Height = 10;
            m_gridBoxEditor.Top = m_tableLayoutPanel.Bottom + 10;
        }


        public void SavePrMaskThreshold(int val)
        {
            Logic.SavePrMaskThreshold(val);
        }

        /// <summary>
        /// The three checks come first because each early return also skips LoadImg and ends the
        /// chain. That happens when the logic is inactive, when the control has no window handle,
        /// or when ControlTimer(false) ran while a load was pending.
        /// </summary>
        private void OnImageReceived(object sender, Image image)
        {
            if (!Logic.Active)
            {
                return;
            }
            if (!IsHandleCreated)
            {
                return;
            }
            if (!m_snapshotTimer)
            {
                return;
            }

            if (image != null)
            {
                m_gridBoxEditor.Location = new Point(WinUtil.REM_0_5, m_tableLayoutPanel.Bottom + WinUtil.REM_1);

                // The editor keeps its width and takes the image's ratio: a 640x480 image at width
                // 520 gives 520 / 1.333 = 390.
                m_gridBoxEditor.Size = new Size(m_gridBoxEditor.Width, (int)(m_gridBoxEditor.Width / ((float)image.Width / (float)image.Height)));
                // The previous snapshot is disposed before it is replaced, because each image the
                // loader delivers is a new object.
                m_gridBoxEditor.Image?.Dispose();
                m_gridBoxEditor.Image = image;

                m_gridBoxEditor.Refresh();
            }
            // Runs for a null image too, so the buttons follow the editor's current bottom even
            // when the picture is kept.
            m_tableLayoutPanelButtons.Top = m_gridBoxEditor.Bottom + WinUtil.REM_1;
            // With the SnapshotOnly restriction the current image stays on screen and no further
            // snapshot is requested.
            if ((Settings.Settings.Restrictions & Settings.Settings.RestrictionFlags.SnapshotOnly) != 0)
            {
                return;
            }
            // Requests the next snapshot as soon as this one is shown.
            LoadImg();
        }

        /// <summary>
        /// Starts one snapshot request. It does nothing unless the snapshot flag is set, a device
        /// is known and the NoVideo restriction is not set.
        /// </summary>
        private void LoadImg()
        {
            if (!m_snapshotTimer)
            {
                return;
            }

            if (m_privacyMaskLogic.SharedValues.Device != null
                && (Settings.Settings.Restrictions & Settings.Settings.RestrictionFlags.NoVideo) == 0)
            {
                IDevice device = m_privacyMaskLogic.SharedValues.Device;
                // Logic.ID selects which input of the device the snapshot comes from.
                m_imageLoader.LoadPicture(device.GetSnapshotURL(Logic.ID, "M", true), device);
            }
        }


        private void m_comboBoxPattern_SelectedIndexChanged(object sender, EventArgs e)
        {
            Logic.OnComboBoxPatternSelectedIndexChanged();
        }

        /// <summary>
        /// The Tag set in InitCheckBox is one-based, so Logic receives 1 to 8.
        /// </summary>
        private void m_checkBoxAM_CheckedChanged(object sender, EventArgs e)
        {
            Logic.OnCheckBoxAMCheckedChanged((int)((CheckBox)sender).Tag);
        }

        /// <summary>
        /// The index reported by the editor is not passed on.
        /// </summary>
        private void m_gridBoxEditor_areaChanged(int index)
        {
            Logic.OnGridBoxEditorAreaChanged();
        }

        private void m_checkBoxHideMasks_CheckedChanged(object sender, EventArgs e)
        {
            Logic.OnCheckBoxHideMasksCheckedChanged(m_checkBoxHideMasks.Checked);
        }

        private void m_checkBoxIVABehindMasks_CheckedChanged(object sender, EventArgs e)
        {
            Logic.OnCheckBoxIVABehindMasksChanged(m_checkBoxIVABehindMasks.Checked);
        }

        private void m_comboBoxPrivacyMask_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Passes the ID of the selected ComboBoxItem rather than its position in the list.
            Logic.OnComboBoxPrivacyMaskSelectedIndexChanged(((ComboBoxItem)(m_comboBoxPrivacyMask.SelectedItem)).ID);
        }

        private void m_checkBoxPrivacyMaskEnabled_CheckedChanged(object sender, EventArgs e)
        {
            Logic.OnCheckBoxPrivacyMaskEnabledCheckedChanged();
        }

        private void m_checkBoxZoomThreshold_CheckedChanged(object sender, EventArgs e)
        {
            Logic.OncheckBoxZoomThresholdCheckedChanged();
        }

        /// <summary>
        /// Does nothing without a device. The dialog is shown modeless and topmost, so this page
        /// and its snapshot chain keep running behind it.
        /// </summary>
        private void m_buttonViewLiveVideo_Click(object sender, EventArgs e)
        {
            if (m_privacyMaskLogic.SharedValues.Device == null)
            {
                return;
            }
            LiveVideoDialog liveVideoDialog = new LiveVideoDialog(m_privacyMaskLogic.SharedValues.Device, Logic.ID, LiveVideoDialog.EncoderType.One, false);
            liveVideoDialog.TopMost = true;
            liveVideoDialog.Show();
            liveVideoDialog.Focus();
        }

        private void m_buttonClearAll_Click(object sender, EventArgs e)
        {
            Logic.OnClearAll();
        }

        /// <summary>
        /// Child controls, including the grid editor added in the constructor, are disposed by
        /// base.Dispose through the Controls collection.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Designer generierter Code

        /// <summary>
        /// Builds a two-column table of six rows. The zoom threshold and IVA rows start hidden, and
        /// the constructor replaces most label texts with translated ones.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_labelActiveMasks = new System.Windows.Forms.Label();
            this.m_comboBoxPattern = new System.Windows.Forms.ComboBox();
            this.m_labelPattern = new System.Windows.Forms.Label();
            this.m_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_labelHideMasks = new System.Windows.Forms.Label();
            this.m_checkBoxHideMasks = new System.Windows.Forms.CheckBox();
            this.m_labelPrivacyMask = new System.Windows.Forms.Label();
            this.m_panelPrivacyMask = new System.Windows.Forms.Panel();
            this.m_checkBoxPrivacyMaskEnabled = new System.Windows.Forms.CheckBox();
            this.m_comboBoxPrivacyMask = new PrivacyMaskComboBox();
            this.m_panelActiveMasks = new System.Windows.Forms.Panel();
            this.m_labelZoomThreshold = new System.Windows.Forms.Label();
            this.m_checkBoxZoomThreshold = new System.Windows.Forms.CheckBox();
            this.m_labelIVABehindMasks = new System.Windows.Forms.Label();
            this.m_checkBoxIVABehindMasks = new System.Windows.Forms.CheckBox();
            this.m_buttonViewLiveVideo = new Design.IxdalinStyle2018.Button();
            this.m_buttonClearAll = new Design.IxdalinStyle2018.Button();
            this.m_tableLayoutPanelButtons = new System.Windows.Forms.TableLayoutPanel();
            this.m_tableLayoutPanel.SuspendLayout();
            this.m_panelPrivacyMask.SuspendLayout();
            this.m_tableLayoutPanelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_labelActiveMasks
            // 
            this.m_labelActiveMasks.AutoSize = true;
            this.m_labelActiveMasks.Location = new System.Drawing.Point(3, 97);
            this.m_labelActiveMasks.Name = "m_labelActiveMasks";
            this.m_labelActiveMasks.Size = new System.Drawing.Size(70, 13);
            this.m_labelActiveMasks.TabIndex = 5;
            this.m_labelActiveMasks.Text = "Active masks";
            // 
            // m_comboBoxPattern
            // 
            this.m_comboBoxPattern.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboBoxPattern.FormattingEnabled = true;
            this.m_comboBoxPattern.Location = new System.Drawing.Point(203, 73);
            this.m_comboBoxPattern.Name = "m_comboBoxPattern";
            this.m_comboBoxPattern.Size = new System.Drawing.Size(146, 21);
            this.m_comboBoxPattern.TabIndex = 4;
            this.m_comboBoxPattern.SelectedIndexChanged += new System.EventHandler(this.m_comboBoxPattern_SelectedIndexChanged);
            // 
            // m_labelPattern
            // 
            this.m_labelPattern.AutoSize = true;
            this.m_labelPattern.Location = new System.Drawing.Point(3, 70);
            this.m_labelPattern.Name = "m_labelPattern";
            this.m_labelPattern.Size = new System.Drawing.Size(41, 13);
            this.m_labelPattern.TabIndex = 3;
            this.m_labelPattern.Text = "Pattern";
            // 
            // m_tableLayoutPanel
            // 
            this.m_tableLayoutPanel.AutoSize = true;
            this.m_tableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_tableLayoutPanel.ColumnCount = 2;
            this.m_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 200F));
            this.m_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tableLayoutPanel.Controls.Add(this.m_labelHideMasks, 0, 0);
            this.m_tableLayoutPanel.Controls.Add(this.m_labelActiveMasks, 0, 4);
            this.m_tableLayoutPanel.Controls.Add(this.m_checkBoxHideMasks, 1, 0);
            this.m_tableLayoutPanel.Controls.Add(this.m_comboBoxPattern, 1, 3);
            this.m_tableLayoutPanel.Controls.Add(this.m_labelPrivacyMask, 0, 2);
            this.m_tableLayoutPanel.Controls.Add(this.m_labelPattern, 0, 3);
            this.m_tableLayoutPanel.Controls.Add(this.m_panelPrivacyMask, 1, 2);
            this.m_tableLayoutPanel.Controls.Add(this.m_panelActiveMasks, 1, 4);
            this.m_tableLayoutPanel.Controls.Add(this.m_labelZoomThreshold, 0, 5);
            this.m_tableLayoutPanel.Controls.Add(this.m_checkBoxZoomThreshold, 1, 5);
            this.m_tableLayoutPanel.Controls.Add(this.m_labelIVABehindMasks, 0, 1);
            this.m_tableLayoutPanel.Controls.Add(this.m_checkBoxIVABehindMasks, 1, 1);
            this.m_tableLayoutPanel.Location = new System.Drawing.Point(0, 10);
            this.m_tableLayoutPanel.Name = "m_tableLayoutPanel";
            this.m_tableLayoutPanel.RowCount = 6;
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanel.Size = new System.Drawing.Size(536, 147);
            this.m_tableLayoutPanel.TabIndex = 6;
            // 
            // m_labelHideMasks
            // 
            this.m_labelHideMasks.AutoSize = true;
            this.m_labelHideMasks.Location = new System.Drawing.Point(3, 0);
            this.m_labelHideMasks.Name = "m_labelHideMasks";
            this.m_labelHideMasks.Size = new System.Drawing.Size(75, 13);
            this.m_labelHideMasks.TabIndex = 0;
            this.m_labelHideMasks.Text = "Disable masks";
            // 
            // m_checkBoxHideMasks
            // 
            this.m_checkBoxHideMasks.AutoSize = true;
            this.m_checkBoxHideMasks.Location = new System.Drawing.Point(203, 3);
            this.m_checkBoxHideMasks.Name = "m_checkBoxHideMasks";
            this.m_checkBoxHideMasks.Size = new System.Drawing.Size(15, 14);
            this.m_checkBoxHideMasks.TabIndex = 1;
            this.m_checkBoxHideMasks.UseVisualStyleBackColor = true;
            this.m_checkBoxHideMasks.CheckedChanged += new System.EventHandler(this.m_checkBoxHideMasks_CheckedChanged);
            // 
            // m_labelPrivacyMask
            // 
            this.m_labelPrivacyMask.AutoSize = true;
            this.m_labelPrivacyMask.Location = new System.Drawing.Point(3, 40);
            this.m_labelPrivacyMask.Name = "m_labelPrivacyMask";
            this.m_labelPrivacyMask.Size = new System.Drawing.Size(70, 13);
            this.m_labelPrivacyMask.TabIndex = 2;
            this.m_labelPrivacyMask.Text = "Privacy mask";
            // 
            // m_panelPrivacyMask
            // 
            this.m_panelPrivacyMask.AutoSize = true;
            this.m_panelPrivacyMask.Controls.Add(this.m_checkBoxPrivacyMaskEnabled);
            this.m_panelPrivacyMask.Controls.Add(this.m_comboBoxPrivacyMask);
            this.m_panelPrivacyMask.Location = new System.Drawing.Point(203, 43);
            this.m_panelPrivacyMask.Name = "m_panelPrivacyMask";
            this.m_panelPrivacyMask.Size = new System.Drawing.Size(330, 24);
            this.m_panelPrivacyMask.TabIndex = 6;
            // 
            // m_checkBoxPrivacyMaskEnabled
            // 
            this.m_checkBoxPrivacyMaskEnabled.AutoSize = true;
            this.m_checkBoxPrivacyMaskEnabled.Location = new System.Drawing.Point(164, 3);
            this.m_checkBoxPrivacyMaskEnabled.Name = "m_checkBoxPrivacyMaskEnabled";
            this.m_checkBoxPrivacyMaskEnabled.Size = new System.Drawing.Size(65, 17);
            this.m_checkBoxPrivacyMaskEnabled.TabIndex = 1;
            this.m_checkBoxPrivacyMaskEnabled.Text = "Enabled";
            this.m_checkBoxPrivacyMaskEnabled.UseVisualStyleBackColor = true;
            this.m_checkBoxPrivacyMaskEnabled.CheckedChanged += new System.EventHandler(this.m_checkBoxPrivacyMaskEnabled_CheckedChanged);
            // 
            // m_comboBoxPrivacyMask
            // 
            this.m_comboBoxPrivacyMask.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboBoxPrivacyMask.FormattingEnabled = true;
            this.m_comboBoxPrivacyMask.Location = new System.Drawing.Point(0, 0);
            this.m_comboBoxPrivacyMask.Name = "m_comboBoxPrivacyMask";
            this.m_comboBoxPrivacyMask.Size = new System.Drawing.Size(146, 21);
            this.m_comboBoxPrivacyMask.TabIndex = 0;
            this.m_comboBoxPrivacyMask.SelectedIndexChanged += new System.EventHandler(this.m_comboBoxPrivacyMask_SelectedIndexChanged);
            // 
            // m_panelActiveMasks
            // 
            this.m_panelActiveMasks.Location = new System.Drawing.Point(203, 100);
            this.m_panelActiveMasks.Name = "m_panelActiveMasks";
            this.m_panelActiveMasks.Size = new System.Drawing.Size(330, 24);
            this.m_panelActiveMasks.TabIndex = 7;
            // 
            // m_labelZoomThreshold
            // 
            this.m_labelZoomThreshold.AutoSize = true;
            this.m_labelZoomThreshold.Location = new System.Drawing.Point(3, 127);
            this.m_labelZoomThreshold.Name = "m_labelZoomThreshold";
            this.m_labelZoomThreshold.Size = new System.Drawing.Size(80, 13);
            this.m_labelZoomThreshold.TabIndex = 8;
            this.m_labelZoomThreshold.Text = "Zoom threshold";
            this.m_labelZoomThreshold.Visible = false;
            // 
            // m_checkBoxZoomThreshold
            // 
            this.m_checkBoxZoomThreshold.AutoSize = true;
            this.m_checkBoxZoomThreshold.Location = new System.Drawing.Point(203, 130);
            this.m_checkBoxZoomThreshold.Name = "m_checkBoxZoomThreshold";
            this.m_checkBoxZoomThreshold.Size = new System.Drawing.Size(15, 14);
            this.m_checkBoxZoomThreshold.TabIndex = 9;
            this.m_checkBoxZoomThreshold.UseVisualStyleBackColor = true;
            this.m_checkBoxZoomThreshold.Visible = false;
            this.m_checkBoxZoomThreshold.CheckedChanged += new System.EventHandler(this.m_checkBoxZoomThreshold_CheckedChanged);
            // 
            // m_labelIVABehindMasks
            // 
            this.m_labelIVABehindMasks.AutoSize = true;
            this.m_labelIVABehindMasks.Location = new System.Drawing.Point(3, 20);
            this.m_labelIVABehindMasks.Name = "m_labelIVABehindMasks";
            this.m_labelIVABehindMasks.Size = new System.Drawing.Size(92, 13);
            this.m_labelIVABehindMasks.TabIndex = 10;
            this.m_labelIVABehindMasks.Text = "IVA behind masks";
            this.m_labelIVABehindMasks.Visible = false;
            // 
            // m_checkBoxIVABehindMasks
            // 
            this.m_checkBoxIVABehindMasks.AutoSize = true;
            this.m_checkBoxIVABehindMasks.Location = new System.Drawing.Point(203, 23);
            this.m_checkBoxIVABehindMasks.Name = "m_checkBoxIVABehindMasks";
            this.m_checkBoxIVABehindMasks.Size = new System.Drawing.Size(15, 14);
            this.m_checkBoxIVABehindMasks.TabIndex = 11;
            this.m_checkBoxIVABehindMasks.UseVisualStyleBackColor = true;
            this.m_checkBoxIVABehindMasks.Visible = false;
            this.m_checkBoxIVABehindMasks.CheckedChanged += new System.EventHandler(this.m_checkBoxIVABehindMasks_CheckedChanged);
            // 
            // m_buttonViewLiveVideo
            // 
            this.m_buttonViewLiveVideo.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.m_buttonViewLiveVideo.Location = new System.Drawing.Point(141, 3);
            this.m_buttonViewLiveVideo.Name = "m_buttonViewLiveVideo";
            this.m_buttonViewLiveVideo.Size = new System.Drawing.Size(132, 23);
            this.m_buttonViewLiveVideo.TabIndex = 7;
            this.m_buttonViewLiveVideo.Text = "View Control...";
            this.m_buttonViewLiveVideo.UseVisualStyleBackColor = true;
            this.m_buttonViewLiveVideo.Click += new System.EventHandler(this.m_buttonViewLiveVideo_Click);
            // 
            // m_buttonClearAll
            // 
            this.m_buttonClearAll.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.m_buttonClearAll.Location = new System.Drawing.Point(3, 3);
            this.m_buttonClearAll.Name = "m_buttonClearAll";
            this.m_buttonClearAll.Size = new System.Drawing.Size(132, 23);
            this.m_buttonClearAll.TabIndex = 8;
            this.m_buttonClearAll.Text = "Clear All";
            this.m_buttonClearAll.UseVisualStyleBackColor = true;
            this.m_buttonClearAll.Click += new System.EventHandler(this.m_buttonClearAll_Click);
            // 
            // m_tableLayoutPanelButtons
            // 
            this.m_tableLayoutPanelButtons.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_tableLayoutPanelButtons.AutoSize = true;
            this.m_tableLayoutPanelButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_tableLayoutPanelButtons.ColumnCount = 2;
            this.m_tableLayoutPanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tableLayoutPanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tableLayoutPanelButtons.Controls.Add(this.m_buttonClearAll, 0, 0);
            this.m_tableLayoutPanelButtons.Controls.Add(this.m_buttonViewLiveVideo, 1, 0);
            this.m_tableLayoutPanelButtons.Location = new System.Drawing.Point(257, 573);
            this.m_tableLayoutPanelButtons.Name = "m_tableLayoutPanelButtons";
            this.m_tableLayoutPanelButtons.RowCount = 1;
            this.m_tableLayoutPanelButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayoutPanelButtons.Size = new System.Drawing.Size(276, 29);
            this.m_tableLayoutPanelButtons.TabIndex = 9;
            // 
            // PrivacyMasksPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_tableLayoutPanelButtons);
            this.Controls.Add(this.m_tableLayoutPanel);
            this.Name = "PrivacyMasksPage";
            this.Size = new System.Drawing.Size(540, 605);
            this.m_tableLayoutPanel.ResumeLayout(false);
            this.m_tableLayoutPanel.PerformLayout();
            this.m_panelPrivacyMask.ResumeLayout(false);
            this.m_panelPrivacyMask.PerformLayout();
            this.m_tableLayoutPanelButtons.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label m_labelActiveMasks;
        private System.Windows.Forms.ComboBox m_comboBoxPattern;
        private System.Windows.Forms.Label m_labelPattern;
        private System.Windows.Forms.TableLayoutPanel m_tableLayoutPanel;
        private System.Windows.Forms.Label m_labelHideMasks;
        private System.Windows.Forms.CheckBox m_checkBoxHideMasks;
        private System.Windows.Forms.Label m_labelPrivacyMask;
        private System.Windows.Forms.Panel m_panelPrivacyMask;
        private System.Windows.Forms.CheckBox m_checkBoxPrivacyMaskEnabled;
        private PrivacyMaskComboBox m_comboBoxPrivacyMask;
        private System.Windows.Forms.Panel m_panelActiveMasks;
        private Design.IxdalinStyle2018.Button m_buttonViewLiveVideo;
        private System.Windows.Forms.Label m_labelZoomThreshold;
        private System.Windows.Forms.CheckBox m_checkBoxZoomThreshold;
        private System.Windows.Forms.Label m_labelIVABehindMasks;
        private System.Windows.Forms.CheckBox m_checkBoxIVABehindMasks;
        private Design.IxdalinStyle2018.Button m_buttonClearAll;
        private System.Windows.Forms.TableLayoutPanel m_tableLayoutPanelButtons;

        /// <summary>
        /// Maps the interface property to Control.Enabled, which also disables every child control
        /// on the page.
        /// </summary>
        bool IPrivacyMasksPage.Enabled 
        { 
            get { return Enabled; } 
            set { Enabled = value; }
        }
    }
}
