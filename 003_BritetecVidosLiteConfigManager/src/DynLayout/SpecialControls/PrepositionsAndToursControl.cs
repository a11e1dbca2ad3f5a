/*
 * Shows the pre-positions (scenes) of the selected devices and lets the user add, delete,
 * overwrite, rename and show them, mark them for the standard tour or for white or IR light, and
 * build and upload an ordered custom tour. The constructor hooks the callbacks of a
 * PrepositionsAndToursValues object. LoadValues asks that object to load and sets the layout for
 * its mode. The lists are rebuilt by InitGUI once loadDone (step 1, other modes) or the tour scene
 * collection's downloadDone reports success. Edits go through m_values and are saved there, and
 * SaveDone with reload set starts LoadValues again. The m_init flag is raised while code changes
 * selections or check boxes, so the handlers that would react to those changes return at once.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Dialogs;
using IxdalinStyle2018 = Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    using Controls = Britetec.Controls;
    public partial class PrepositionsAndToursControl : UserControl
    {

        /// <summary>
        /// Owner of this control: supplies the freeze state and the target devices, and receives
        /// the lock, the error flag and the value-received event.
        /// </summary>
        internal PrepositionsAndTours m_parent;

        /// <summary>
        /// Model behind both lists: titles, standard-tour flags, light flags and tour scenes. It is
        /// created once in the constructor and never replaced.
        /// </summary>
        PrepositionsAndToursValues m_values;

        /// <summary>
        /// Guard flag: while true, the preset tool strip handlers, the check box handlers and
        /// OnPrepositions_SelectedIndexChanged return without doing anything. LoadValues sets it
        /// and leaves it set; InitGUI clears it near its end.
        /// </summary>
        bool m_init;

        /// <summary>
        /// Looks up the caption under the "PrepositionsAndTours" context; every user-visible string
        /// in this control goes through here.
        /// </summary>
        string tr(string text)
        {
            return Translator.Translate("PrepositionsAndTours", text);
        }

        public PrepositionsAndToursControl(PrepositionsAndTours parent)
        {
            // Must run first: the designer creates the controls whose designer captions are
            // overwritten with translated text below.
            InitializeComponent();

            this.m_labelPrepositions.Text                   = tr("Pre-positions");
            this.m_toolStripButtonAddPreset.Text            = tr("Add pre-position");
            this.m_toolStripButtonDeletePreset.Text         = tr("Delete pre-position");
            this.m_toolStripButtonOverwritePreset.Text      = tr("Overwrite pre-position");
            this.m_toolStripButtonShowPreset.Text           = tr("Show pre-position");
            this.m_checkBoxIncludeInStandardTour.Text       = tr("Include in standard tour (marked with *)");
            this.m_checkBoxWhiteLight.Text                  = tr("White light (marked with #)");
            this.m_checkBoxIrLight.Text                     = tr("IR light (marked with #)");
            this.m_labelCustomTour.Text                     = tr("Custom tour");
            this.m_buttonUpload.Text                        = tr("Upload");
            this.m_toolStripButtonTop.ToolTipText           = tr("Up");
            this.m_toolStripButtonDown.ToolTipText          = tr("Down");
            this.m_toolStripButtonRemove.ToolTipText        = tr("Delete");

            this.m_parent = parent;
            // The model is built from the parent before the subscriptions below, which attach to
            // its events and to its tour scene collection.
            this.m_values = new PrepositionsAndToursValues(this.m_parent);

            this.m_values.m_tourSceneCollection.downloadDone    += this.m_tourSceneCollection_downloadDone;
            this.m_values.m_tourSceneCollection.uploadDone      += this.m_tourSceneCollection_uploadDone;
            this.m_values.m_tourSceneCollection.uploadProgress  += this.m_tourSceneCollection_uploadProgress;
            this.m_values.saveDone                              += this.SaveDone;
            this.m_values.saveFailed                            += this.SaveFailed;
            this.m_values.loadDone                              += this.LoadDone;
            this.m_values.loadFailed                            += this.LoadFailed;
            this.m_values.loadProgress                          += this.LoadProgress;
        }

        /// <summary>
        /// Only step 1 drives the bar. Example: max 40 sets Maximum to 40, progress 0 shows the
        /// bar, and a progress of 41 is skipped because ProgressBar.Value throws when set above
        /// Maximum.
        /// </summary>
        private void LoadProgress(int step, int progress, int max)
        {
            if (step != 1)
                return;
            if (max != m_progressBar.Maximum)
                m_progressBar.Maximum = max;
            // The bar is shown only by a report with progress 0; if the first report of step 1 is
            // higher, the bar stays hidden.
            if (progress == 0 && !m_progressBar.Visible)
                m_progressBar.Visible = true;
            if (progress <= m_progressBar.Maximum)
                m_progressBar.Value = progress;
        }

        private void LoadDone(int step, int progress, int max)
        {
            m_progressBar.Visible = false;

            // In ScenesAndCustomTour mode nothing is built here; there InitGUI runs from
            // m_tourSceneCollection_downloadDone, which also fills the custom tour list.
            if (step == 1 && m_values.Mode != PrepositionsAndToursValues.ModeEn.ScenesAndCustomTour)
            {
                InitGUI();
                m_parent.SendEventValueReceived();
            }
        }

        /// <summary>
        /// The lists are not rebuilt, so Enabled stays as LoadValues left it (false) until a later
        /// successful load.
        /// </summary>
        private void LoadFailed(int step, int progress, int max)
        {
            m_progressBar.Visible = false;
            m_parent.ReadWriteError = true;
        }

        /// <summary>
        /// A save that asks for a reload starts LoadValues, whose load callbacks then rebuild the
        /// lists.
        /// </summary>
        private void SaveDone(bool reload)
        {
            if (reload)
            {
                LoadValues();
            }
        }

        /// <summary>
        /// The reload flag is ignored on failure; only the parent's error flag is set.
        /// </summary>
        private void SaveFailed(bool reload)
        {
            m_parent.ReadWriteError = true;
        }


        /// <summary>
        /// Rebuilds both lists from m_values and enables the control. m_init is held true
        /// throughout so the selection and check box changes made here do not trigger saves; at the
        /// end OnPrepositions_SelectedIndexChanged is called once to sync the buttons and check
        /// boxes with the new selection.
        /// </summary>
        void InitGUI()
        {
            Enabled = true;

            m_init = true;

            m_checkBoxWhiteLight.Visible  = m_values.WhiteLightEnabled;
            m_checkBoxIrLight.Visible     = m_values.IRLightEnabled;

            m_listBoxPrepositions.Items.Clear();
            // Keyed by preset index so the list shows presets in ascending index order whatever
            // order the title collection enumerates in.
            var listItems = new SortedList<int, string>();

            foreach (var info in m_values.m_svcPrepositionTitle)
            {
                // Entry text is the 1-based number, ")", a tab, then markers and title. Example:
                // key 2, in the tour, light value 1, title "Gate" gives "3)\t*#Gate"; key 0 with
                // neither flag and title "Door" gives "1)\t Door"; a multiple value gives "1)\t"
                // plus Translations.Multiple with no markers.
                string str = (info.Key + 1).ToString() + ")\t";
                if (info.Value.MultipleValue)
                {
                    str += Translations.Multiple;
                }
                else
                {
                    // ContainsKey is checked before the indexer; "*" needs a tour value above
                    // zero, and otherwise a space keeps the titles aligned.
                    if(m_values.m_ivcPrepositionTour.ContainsKey(info.Key) && m_values.m_ivcPrepositionTour[info.Key].Value > 0)
                    {
                        str += "*";
                    }
                    else
                    {
                        str += " ";
                    }

                    // "#" is added only from GetPrepositionPresetInfoLights, for a value above
                    // zero.
                    int lightValue = m_values.GetPrepositionPresetInfoLights(info.Key);
                    if(lightValue > 0)
                    {
                        str += "#";
                    }

                    str += info.Value.Value;
                }

                listItems.Add(info.Key, str);
            }

            foreach (var info in listItems)
            {
                // Each item carries its text and the 0-based preset index as ID; the handlers read
                // the ID, and only m_buttonMoveRight_Click parses the text.
                m_listBoxPrepositions.Items.Add(new Controls.ListBoxItem(info.Value, info.Key));
            }

            if (m_listBoxPrepositions.Items.Count > 0)
            {
                // Raises SelectedIndexChanged, but with m_init still true the handler returns
                // early; the sync happens at the end of this method.
                m_listBoxPrepositions.SelectedIndex = 0;
            }


            if (m_values.Mode == PrepositionsAndToursValues.ModeEn.ScenesAndCustomTour)
            {
                m_listBoxCustomTour.Items.Clear();

                // The container's Value is a 1-based preset number, so lookups and the item ID use
                // Value - 1; example Value 5 looks up key 4 and stores ID 4.
                var map = m_values.m_tourSceneCollection.Get();
                foreach (KeyValuePair<int, Int32ValueContainer> info in map)
                {
                    // A tour entry is listed only when every device reported it (ValueCount equals
                    // DevicesCount) and its preset exists in the tour flag map.
                    if (info.Value.ValueCount == m_values.DevicesCount && m_values.m_ivcPrepositionTour.ContainsKey(info.Value.Value - 1))
                    {
                        string str = "";
                        if (info.Value.MultipleValue)
                        {
                            str = Translations.Multiple;
                        }
                        else
                        {
                            StringValueContainer svc = null;
                            if(m_values.m_svcPrepositionTitle.TryGetValue(info.Value.Value-1, out svc))
                            {
                                str = svc.Value;
                            }
                            else
                            {
                                // Fallback name with the 1-based number, e.g. "Pre-position 5" for
                                // Value 5.
                                str = string.Format(tr("Pre-position {0}"), info.Value.Value);
                            }
                        }

                        m_listBoxCustomTour.Items.Add(new Controls.ListBoxItem(str, info.Value.Value - 1));
                    }
                }
            }

            // Depends on the freshly filled preset list, so it must follow the rebuild.
            CheckEnableButtonAddPreset();

            // Cleared before the call below, which would otherwise return at once.
            m_init = false;

            OnPrepositions_SelectedIndexChanged();
        }

        /// <summary>
        /// Starts a load for the parent's target devices; the control stays disabled until InitGUI
        /// runs from a load or download callback. A missing parent or a frozen parent skips the
        /// load.
        /// </summary>
        public void LoadValues()
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze)
            {
                return;
            }

            Enabled = false;

            m_init = true;

            // The initial value has no effect: an out argument is always assigned by the callee.
            bool multipleValuesSelected = true;
            // On false the parent is locked with a message and still gets the value-received
            // event, though no values were loaded.
            if(!m_values.LoadValues(m_parent.Info.IDynParentControl.IResourceView.Targets.Devices, out multipleValuesSelected))
            {
                m_parent.LockControl(tr("Not all of the selected devices have a suitable firmware version."));
                m_parent.SendEventValueReceived();
                return;
            }

            var mode = m_values.Mode;

            // Sizes are scaled by WinScale; at 1.5 the wider layout is 750 by 610 pixels. Scenes
            // mode widens the single list to 348 and leaves the custom tour controls unchanged,
            // which the designer creates hidden; other modes show them beside a 175-wide list.
            switch (mode)
            {
                case PrepositionsAndToursValues.ModeEn.Scenes:
                    Width = (int)(428.0f * IxdalinStyle2018.Scale.WinScale);
                    Height = (int)(407.0f * IxdalinStyle2018.Scale.WinScale);
                    m_listBoxPrepositions.Width = (int)(348.0f * IxdalinStyle2018.Scale.WinScale);
                    break;
                default:
                    Width = (int)(500.0f * IxdalinStyle2018.Scale.WinScale);
                    Height = (int)(407.0f * IxdalinStyle2018.Scale.WinScale);
                    m_listBoxPrepositions.Width = (int)(175.0f * IxdalinStyle2018.Scale.WinScale);
                    m_buttonMoveRight.Visible = true;
                    m_labelCustomTour.Visible = true;
                    m_listBoxCustomTour.Visible = true;
                    m_flowLayoutPanelCustomTourRight.Visible = true;
                    m_buttonUpload.Visible = true;
                    break;
            }

            // Delete and Overwrite are shown or hidden by the flag the model returned.
            m_toolStripButtonDeletePreset.Visible = multipleValuesSelected;
            m_toolStripButtonOverwritePreset.Visible = multipleValuesSelected;
        }

        /// <summary>
        /// Clearing the lists first leaves no selected item, so the CheckedChanged handlers fired
        /// by the unchecks below return at their SelectedItem check.
        /// </summary>
        public void Reset()
        {
            m_listBoxPrepositions.Items.Clear();

            m_listBoxCustomTour.Items.Clear();

            m_checkBoxIncludeInStandardTour.Checked = false;
            m_checkBoxWhiteLight.Checked = false;
            m_checkBoxIrLight.Checked = false;

            m_values.Reset();
        }

        /// <summary>
        /// Does nothing when the model rejects the scene. Otherwise the lists are rebuilt before
        /// saving so the new entry appears at once, and the save gets a one-element list of index
        /// and name.
        /// </summary>
        void AddScene(int index, string name)
        {
            if (!m_values.AddScene(index, name))
            {
                return;
            }

            InitGUI();

            var list = new List<GenericContainer2<int, string>>();
            list.Add(new GenericContainer2<int, string>(index, name));

            m_values.SaveScene(list);
        }

        /// <summary>
        /// Moves the selected custom tour entry one place up (top true) or down, returning at
        /// either end. Example: three entries with index 2 selected and top false gives 3, which is
        /// not below the count of 3, so nothing moves.
        /// </summary>
        void MoveListItem(bool top)
        {
            if (m_listBoxCustomTour.SelectedItem == null)
                return;

            int newIndex = m_listBoxCustomTour.SelectedIndex;
            if (top)
            {
                newIndex--;
                if (newIndex < 0)
                    return;
            }
            else
            {
                newIndex++;
                if (newIndex >= m_listBoxCustomTour.Items.Count)
                    return;
            }

            Controls.ListBoxItem listItem    = (Controls.ListBoxItem)m_listBoxCustomTour.SelectedItem;
            Controls.ListBoxItem newListItem = new Controls.ListBoxItem(listItem.Text, listItem.ID);

            // The moved entry is re-added as a new item with the same text and ID; selecting it
            // raises SelectedIndexChanged, which updates the move buttons.
            m_listBoxCustomTour.Items.Remove(listItem);
            m_listBoxCustomTour.Items.Insert(newIndex, newListItem);
            m_listBoxCustomTour.SelectedIndex = newIndex;
        }

        /// <summary>
        /// Enables Add when some index from 0 to count-1 is not an ID in the preset list. Example:
        /// count 4 and IDs 0, 1, 3 leave 2 free, so Add is enabled. If the count cannot be read,
        /// the button keeps its state.
        /// </summary>
        void CheckEnableButtonAddPreset()
        {
            int count = 0;
            if (!m_values.GetPresetCount(out count))
            {
                return;
            }

            bool enabled = false;

            for (int i = 0; i < count; ++i)
            {
                bool found = true;

                foreach (object item in m_listBoxPrepositions.Items)
                {
                    Controls.ListBoxItem listItem = (Controls.ListBoxItem)item;
                    if (listItem.ID == i)
                    {
                        found = false;
                        break;
                    }
                }

                if (found)
                {
                    enabled = true;
                    break;
                }
            }

            m_toolStripButtonAddPreset.Enabled = enabled;
        }

        /// <summary>
        /// On success the lists are rebuilt and the parent notified; on failure the bar is hidden
        /// and the parent's error flag set.
        /// </summary>
        void m_tourSceneCollection_downloadDone(bool successful)
        {
            if (successful)
            {
                InitGUI();
                m_parent.SendEventValueReceived();
            }
            else
            {
                m_progressBar.Visible = false;
                m_parent.ReadWriteError = true;
            }
        }

        /// <summary>
        /// Hides the bar in both cases; only a failure shows a warning.
        /// </summary>
        private void m_tourSceneCollection_uploadDone(bool successful)
        {
            m_progressBar.Visible = false;

            if(!successful)
            {
                TopMostMessageBox.Show(tr("Error uploading the custom tour."), tr("Upload Custom Tour"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Maximum is set to 100 by m_buttonUpload_Click, so the percent is used directly.
        /// </summary>
        private void m_tourSceneCollection_uploadProgress(int percent)
        {
            m_progressBar.Value = percent;
        }

        /// <summary>
        /// Offers only free indices in the dialog, keyed by 0-based index with 1-based labels.
        /// Example: count 4, list IDs 0 and 2, none used in the map gives {1: "2", 3: "4"}.
        /// </summary>
        private void m_toolStripButtonAddPreset_Click(object sender, EventArgs e)
        {
            if (m_init)
                return;

            Dictionary<int, string> items = new Dictionary<int, string>();

            int count = 0;
            if (!m_values.GetPresetCount(out count))
            {
                return;
            }

            for (int i = 0; i < count; ++i)
            {
                bool found = true;

                foreach (object item in m_listBoxPrepositions.Items)
                {
                    Controls.ListBoxItem listItem = (Controls.ListBoxItem)item;
                    if (listItem.ID == i || m_values.PresetUsedInMap(i))
                    {
                        found = false;
                        break;
                    }
                }

                if (found)
                {
                    items.Add(i, (i + 1).ToString());
                }
            }

            ComboBoxTextBoxDialog dialog = new ComboBoxTextBoxDialog();
            dialog.Text = tr("Add New Preposition");
            dialog.ComboBoxLabelText = tr("Number");
            dialog.TextBoxLabelText = tr("Name");

            dialog.ComboBoxValueMap = items;
            dialog.TextBoxMaxLength = 20;
            dialog.SetFirstComboBoxItem();

            // -1 marks a cancelled dialog and stays -1 unless OK is pressed.
            int newPresetIndex = -1;
            string newPresetTitle = "";

            DialogResult result = dialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                newPresetIndex = dialog.SelectedComboBoxValue;
                newPresetTitle = dialog.TextBoxText;
            }

            dialog.Dispose();

            if (newPresetIndex < 0)
                return;

            // An empty name becomes "Pre-position N" with the 1-based number; this default is not
            // passed through tr.
            if(newPresetTitle.Length == 0)
            {
                newPresetTitle = "Pre-position " + (newPresetIndex + 1).ToString();
            }

            AddScene(newPresetIndex, newPresetTitle);
        }

        /// <summary>
        /// Asks for confirmation, then passes the IDs of all selected entries to the model in one
        /// call. The list is not rebuilt here.
        /// </summary>
        private void m_toolStripButtonDeletePreset_Click(object sender, EventArgs e)
        {
            if (m_init)
                return;

            if (m_listBoxPrepositions.SelectedItems == null || m_listBoxPrepositions.SelectedItems.Count == 0)
                return;

            if (TopMostMessageBox.Show(tr("Delete selected pre-positions?"), tr("Delete Scene"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                return;

            var indexes = new List<int>();

            foreach(Controls.ListBoxItem item in m_listBoxPrepositions.SelectedItems)
            {
                indexes.Add(item.ID);
            }

            m_values.RemoveScene(indexes);
        }

        /// <summary>
        /// Saves each selected preset again under its current title. The button is enabled only for
        /// a single selection, but the loop accepts several; entries without a title are skipped.
        /// </summary>
        private void m_toolStripButtonOverwritePreset_Click(object sender, EventArgs e)
        {
            if (m_init)
                return;

            if (m_listBoxPrepositions.SelectedItems == null || m_listBoxPrepositions.SelectedItems.Count == 0)
                return;

            if (TopMostMessageBox.Show(tr("Overwrite current pre-position?"), tr("Overwrite Pre-position"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                return;

            var list = new List<GenericContainer2<int, string>>();

            foreach (Controls.ListBoxItem item in m_listBoxPrepositions.SelectedItems)
            {
                if(m_values.m_svcPrepositionTitle.ContainsKey(item.ID))
                {
                    list.Add(new GenericContainer2<int, string>(item.ID, m_values.m_svcPrepositionTitle[item.ID].Value));
                }
            }

            m_values.SaveScene(list);
        }

        /// <summary>
        /// Sends the first selected entry's index to the model.
        /// </summary>
        void m_toolStripButtonShowPreset_Click(object sender, EventArgs e)
        {
            if (m_init)
                return;

            if (m_listBoxPrepositions.SelectedItem == null)
                return;

            Controls.ListBoxItem listItem = (Controls.ListBoxItem)m_listBoxPrepositions.SelectedItem;
            if (listItem == null)
                return;

            m_values.ShowPreset(listItem.ID);
        }

        void m_listBoxPrepositions_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnPrepositions_SelectedIndexChanged();
        }

        /// <summary>
        /// Overwrite and Show are enabled only when exactly one entry is selected. The selected
        /// entry's tour and light flags are then copied into the check boxes with m_init raised, so
        /// their CheckedChanged handlers do not write the values back.
        /// </summary>
        void OnPrepositions_SelectedIndexChanged()
        {
            if (m_init)
                return;

            bool enablePresetButtons = true;

            if (m_listBoxPrepositions.SelectedItems == null || m_listBoxPrepositions.SelectedItems.Count != 1)
            {
                enablePresetButtons = false;
            }

            m_toolStripButtonOverwritePreset.Enabled = enablePresetButtons;
            m_toolStripButtonShowPreset.Enabled = enablePresetButtons;

            if (m_listBoxPrepositions.SelectedItem == null)
            {
                return;
            }

            Controls.ListBoxItem listItem = (Controls.ListBoxItem)m_listBoxPrepositions.SelectedItem;
            if(listItem == null)
            {
                return;
            }

            m_init = true;

            if(m_values.m_ivcPrepositionTour.ContainsKey(listItem.ID) && m_values.m_ivcPrepositionTour[listItem.ID].Value > 0)
            {
                m_checkBoxIncludeInStandardTour.Checked = true;
            }
            else
            {
                m_checkBoxIncludeInStandardTour.Checked = false;
            }

            m_checkBoxWhiteLight.Checked = m_values.GetPrepositionPresetInfoLights(listItem.ID) > 0;
            m_checkBoxIrLight.Checked = m_values.GetPrepositionPresetInfoIrLights(listItem.ID) > 0;

            m_init = false;
        }

        /// <summary>
        /// Renames the entry in a dialog whose number combo is locked to this preset. Unlike
        /// adding, an empty name is saved as typed; Cancel disposes the dialog and returns.
        /// </summary>
        private void m_listBoxPrepositions_DoubleClick(object sender, EventArgs e)
        {
            if (m_listBoxPrepositions.SelectedItem == null)
                return;

            Controls.ListBoxItem listItem = (Controls.ListBoxItem)m_listBoxPrepositions.SelectedItem;
            if (listItem == null)
                return;

            Dictionary<int, string> items = new Dictionary<int, string>();
            items.Add(listItem.ID, (listItem.ID + 1).ToString());

            ComboBoxTextBoxDialog dialog = new ComboBoxTextBoxDialog();
            dialog.Text = tr("Edit Pre-position");
            dialog.ComboBoxLabelText = tr("Number");
            dialog.TextBoxLabelText = tr("Name");

            dialog.ComboBoxValueMap = items;
            dialog.SetFirstComboBoxItem();
            dialog.TextBoxText = m_values.m_svcPrepositionTitle[listItem.ID].String;
            dialog.ComboBox.Enabled = false;
            dialog.TextBoxMaxLength = 20;

            int newPresetIndex = -1;
            string newPresetTitle = "";

            DialogResult result = dialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                newPresetIndex = dialog.SelectedComboBoxValue;
                newPresetTitle = dialog.TextBoxText;
            }
            else
            {
                dialog.Dispose();
                return;
            }

            dialog.Dispose();

            m_values.SaveSceneName(newPresetIndex, newPresetTitle);
        }

        /// <summary>
        /// The index is taken before InitGUI, which reselects the first entry; the save then uses
        /// the preset the user changed. The rebuild refreshes the "*" marker.
        /// </summary>
        private void m_checkBoxIncludeInStandardTour_CheckedChanged(object sender, EventArgs e)
        {
            if (m_init)
                return;

            if (m_listBoxPrepositions.SelectedItem == null)
            {
                return;
            }

            Controls.ListBoxItem listItem = (Controls.ListBoxItem)m_listBoxPrepositions.SelectedItem;
            if(listItem == null)
            {
                return;
            }

            int index = listItem.ID;

            m_values.SetPrepositionTour(index, m_checkBoxIncludeInStandardTour.Checked);

            InitGUI();

            m_values.SavePrepositionTour(index);
        }

        /// <summary>
        /// Same pattern as the standard-tour box: set, rebuild the list, then save the index
        /// captured before the rebuild.
        /// </summary>
        private void m_checkBoxWhiteLight_CheckedChanged(object sender, EventArgs e)
        {
            if (m_init)
                return;

            if (m_listBoxPrepositions.SelectedItem == null)
                return;

            Controls.ListBoxItem listItem = (Controls.ListBoxItem)m_listBoxPrepositions.SelectedItem;
            if (listItem == null)
                return;

            int index = listItem.ID;

            m_values.SetPrepositionPresetInfoLights(index, m_checkBoxWhiteLight.Checked);

            InitGUI();

            m_values.SavePrepositionWhiteLight(index);
        }

        /// <summary>
        /// Same pattern for the IR light flag, with its own setter and save call.
        /// </summary>
        private void m_checkBoxIrLight_CheckedChanged(object sender, EventArgs e)
        {
            if (m_init)
                return;

            if (m_listBoxPrepositions.SelectedItem == null)
                return;

            Controls.ListBoxItem listItem = (Controls.ListBoxItem)m_listBoxPrepositions.SelectedItem;
            if (listItem == null)
                return;

            int index = listItem.ID;

            m_values.SetPrepositionPresetInfoIrLights(index, m_checkBoxIrLight.Checked);

            InitGUI();

            m_values.SavePrepositionIrLight(index);
        }

        /// <summary>
        /// Appends the selected presets to the custom tour, capped at 64 entries. Example: 60 in
        /// the tour and 6 selected shows the warning, adds four, and stops when the count reaches
        /// 65. Presets already in the tour can be added again.
        /// </summary>
        private void m_buttonMoveRight_Click(object sender, EventArgs e)
        {
            if (m_listBoxPrepositions.SelectedItems == null || m_listBoxPrepositions.SelectedItems.Count == 0)
                return;

            if (m_listBoxCustomTour.Items.Count + m_listBoxPrepositions.SelectedItems.Count > 64)
            {
                TopMostMessageBox.Show(tr("The maximum number of pre-positions for the custom tour is reached. Not all pre-positions may have been added to the custom tour."), tr("Add Custom Tour"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            int count = m_listBoxCustomTour.Items.Count;

            foreach (Controls.ListBoxItem listBoxTourItem in m_listBoxPrepositions.SelectedItems)
            {
                count++;
                if (count  > 64)
                {
                    break;
                }

                string sceneName = listBoxTourItem.Text;
                // The title after the tab is trimmed of spaces and '*' at both ends; "3)\t*Gate"
                // gives "Gate", while "3)\t*#Gate" keeps "#Gate" because '#' is not trimmed.
                int pos = sceneName.IndexOf("\t");
                if (pos >= 0)
                {
                    sceneName = sceneName.Substring(pos + 1).Trim(new char[] { ' ', '*' });
                }

                var listItem = new Controls.ListBoxItem(sceneName, listBoxTourItem.ID);
                m_listBoxCustomTour.Items.Add(listItem);
            }
        }

        private void m_toolStripButtonTop_Click(object sender, EventArgs e)
        {
            MoveListItem(true);
        }

        private void m_toolStripButtonDown_Click(object sender, EventArgs e)
        {
            MoveListItem(false);
        }

        /// <summary>
        /// The selected items are copied first because removing them while iterating SelectedItems
        /// would change the collection being iterated.
        /// </summary>
        private void m_toolStripButtonRemove_Click(object sender, EventArgs e)
        {
            if (m_listBoxCustomTour.SelectedItems == null || m_listBoxCustomTour.SelectedItems.Count == 0)
                return;

            var objects = new List<object>();

            foreach (object obj in m_listBoxCustomTour.SelectedItems)
            {
                objects.Add(obj);
            }

            foreach (var obj in objects)
            {
                m_listBoxCustomTour.Items.Remove(obj);
            }
        }

        /// <summary>
        /// The bar is reset to a 0 to 100 range for the percent reports. The IDs are sent in
        /// displayed order, which is the order the tour uses.
        /// </summary>
        private void m_buttonUpload_Click(object sender, EventArgs e)
        {
            m_progressBar.Value = 0;
            m_progressBar.Maximum = 100;
            m_progressBar.Visible = true;

            List<int> ppList = new List<int>();
            foreach (Controls.ListBoxItem listItem in m_listBoxCustomTour.Items)
            {
                ppList.Add(listItem.ID);
            }

            m_values.SaveCustomTours(ppList);
        }

        /// <summary>
        /// Up and Down need exactly one selection, since MoveListItem moves a single entry.
        /// Example: three entries with the last selected enables Up and Remove but not Down;
        /// several selected enables only Remove.
        /// </summary>
        private void m_listBoxCustomTour_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (m_listBoxCustomTour.SelectedItems.Count)
            {
                case 0:
                    m_toolStripButtonTop.Enabled = false;
                    m_toolStripButtonDown.Enabled = false;
                    m_toolStripButtonRemove.Enabled = false;
                    break;
                case 1:
                    m_toolStripButtonTop.Enabled = (m_listBoxCustomTour.SelectedIndex > 0);
                    m_toolStripButtonDown.Enabled = (m_listBoxCustomTour.SelectedIndex < m_listBoxCustomTour.Items.Count - 1);
                    m_toolStripButtonRemove.Enabled = true;
                    break;
                default:
                    m_toolStripButtonTop.Enabled = false;
                    m_toolStripButtonDown.Enabled = false;
                    m_toolStripButtonRemove.Enabled = true;
                    break;
            }
        }
    }
}
