/*
 * Edits the stored pre-positions of the selected camera devices: a selector lists every
 * pre-position, and the controls below it show and change that pre-position's focus limits,
 * exposure-area mode, focus-spot mode, light settings and exposure rectangle. Loading runs in
 * three stages kept in m_loadStage: LoadValues reads each device's pre-position list and a second
 * value, LoadPrePositionTitle reads a title for each set pre-position, and LoadPrePositionValues
 * reads the selected pre-position's settings. AddValue stores each reply in a per-device
 * ValueCollection, and OnValuesLoaded moves to the next stage. Edits are queued in ChangedControls
 * and written by SaveValues to the instance of the last chosen pre-position. The nested
 * ExposureAreaParser converts the exposure rectangle between an 8-byte device value and a
 * four-vertex polygon for the editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Text;

using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class CmPrePositionSettings : DynControlManager<System.Object>
    {
        /// <summary>
        /// Control ids matched by OnValueChanged, GetSlave and SaveValues; each string must equal
        /// the name the layout gives the control.
        /// </summary>
        public class CIDs
        {
            public const string PrePosition = "PrePosition";
            public const string Name = "Name";
            public const string AutomaticExposureArea = "AutomaticExposureArea";
            public const string PolygonEditor = "PolygonEditor";
            public const string FocusSpotMode = "FocusSpotMode";
            public const string Autofocus = "Autofocus";
            public const string DayNearLimit = "DayNearLimit";
            public const string NightNearLimit = "NightNearLimit";
            public const string VisibleLightMode = "VisibleLightMode";
            public const string VisibleLightIntensity = "VisibleLightIntensity";
        }
       
        /// <summary>
        /// Holds one ValueCollection per device, plus a WhiteLight container that InitGUI fills
        /// from every device so it can tell whether they all agree.
        /// </summary>
        public class DeviceValueCollection : DeviceValueCollectionBase<ValueCollection>
        {
            public Britetec.VidosLite.ConfigManager.Collections.ValueContainer.BoolValueContainer WhiteLight
            {
                get;
            } = new Britetec.VidosLite.ConfigManager.Collections.ValueContainer.BoolValueContainer();
            /// <summary>
            /// Resets WhiteLight together with the per-device data, so a reload starts without the
            /// previous devices' light state.
            /// </summary>
            public override void Clear()
            {
                base.Clear();
                WhiteLight.Reset();
            }
        }

        /// <summary>
        /// Per-device values filled by AddValue: the pre-position list and titles from the first
        /// two load stages, and seven containers for the selected pre-position from the third.
        /// </summary>
        public class ValueCollection : ValueCollectionBase
        {
            public bool WhiteLight { get; set; }

            public Britetec.VidosLite.ConfigManager.BiComTools.BiComValPrePosition PrePosition { get; set; } = new BiComValPrePosition(256);
            public Dictionary<Int32, string> PrePositionTitle { get; set; } = new Dictionary<Int32, string>();
            public UInt16ValueContainer FocusMode { get; set; } = new UInt16ValueContainer();
            public UInt16ValueContainer DayNearFocusLimit { get; set; } = new UInt16ValueContainer();
            public UInt16ValueContainer NightNearFocusLimit { get; set; } = new UInt16ValueContainer();
            public UInt16ValueContainer AutoExposureSpotMode { get; set; } = new UInt16ValueContainer();
            public UInt16ValueContainer FocusSpotMode { get; set; } = new UInt16ValueContainer();
            public UInt16ValueContainer VisibleLightMode { get; set; } = new UInt16ValueContainer();
            public UInt16ValueContainer VisibleLightIntensity { get; set; } = new UInt16ValueContainer();

            /// <summary>
            /// Empties only the seven containers of the selected pre-position, so the values of the
            /// previously selected one are gone before the next batch arrives; WhiteLight, the
            /// pre-position list and the titles stay.
            /// </summary>
            public void ClearSelValues()
            {
                FocusMode.Reset();
                DayNearFocusLimit.Reset();
                NightNearFocusLimit.Reset();
                AutoExposureSpotMode.Reset();
                FocusSpotMode.Reset();
                VisibleLightMode.Reset();
                VisibleLightIntensity.Reset();
            }
        }
        /// <summary>
        /// Stages in the order OnValuesLoaded runs them; Reset puts the sequence back at
        /// Prepositions.
        /// </summary>
        public enum LoadStageEn
        {
            Prepositions
            , PrepositionTitle
            , SelPrePositionValues
        }

        /// <summary>
        /// Devices taken from the parent's resource targets at each LoadValues; their count is the
        /// expected number of values per control.
        /// </summary>
        List<IDevice> m_devices = new List<IDevice>();
        DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();
        private LoadStageEn m_loadStage;
        /// <summary>
        /// Key of the pre-position the user last chose. InitGUI uses it to restore the selection
        /// after a reload, and SaveValues uses it as the instance that edits are written to.
        /// </summary>
        private string m_lastSelectedPrePosition = "";
        public CmPrePositionSettings() : base() { m_control = new Object(); }
        /// <summary>
        /// Changing the selector reloads data and is not recorded as an edit. Changing any other
        /// control marks the page changed and queues the new value under its control id for
        /// SaveValues.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            base.OnValueChanged(iDynControl);
            CmTarget cmTarget = ControlManagerTools.Parse(iDynControl);

            switch (cmTarget.Name)
            {
                case CIDs.PrePosition:
                    // If unsaved edits exist and the user agrees to save, the save is started
                    // through the parent and the new selection is not loaded here.
                    if (ShallSaveValues())
                    {
                        return;
                    }
                    // Clearing the flag keeps the selection itself from being treated as a setting
                    // that needs saving.
                    iDynControl.IsValueChanged = false;
                    m_lastSelectedPrePosition = iDynControl.ValueString;
                    OnPrePositionChanged();
                    return;
                // The exposure rectangle is reloaded for the new mode, and the case then falls
                // through so the mode change is still queued as an edit.
                case CIDs.AutomaticExposureArea:
                    LoadAutoExposureSpotRegion();
                    break;
            }

            SetValueChanged();
            m_deviceValueCollection.ChangedControls.Add(0, cmTarget.Name, iDynControl.ValueString);
        }

        /// <summary>
        /// Runs after the titles arrive. It builds the selector's value map from the titles of
        /// every device and either restores the last selection or shows a placeholder entry with
        /// default values.
        /// </summary>
        private void InitGUI()
        {
            ValueMapCreator d = new ValueMapCreator();

            foreach (ValueCollection vc in m_deviceValueCollection.Values)
            {
                foreach (KeyValuePair<Int32, String> kv in vc.PrePositionTitle)
                {
                    d.Add(kv.Value, kv.Key.ToString());
                }
                // Each device's flag is assigned to the shared container in turn, so the container
                // can record whether the devices disagree.
                m_deviceValueCollection.WhiteLight.Value = vc.WhiteLight;
            }
            // The visible-light row is shown only when WhiteLight holds one value across the
            // devices and that value is true.
            GetSlave(CIDs.VisibleLightMode).ParentControl.Visible = !m_deviceValueCollection.WhiteLight.MultipleValue && m_deviceValueCollection.WhiteLight.Value;
            StringBuilder sb = new StringBuilder();
            sb.Append(d.Create(m_devices.Count()));
            // The placeholder is used when nothing was chosen yet or when the last key is no
            // longer in the map, for example after its pre-position disappeared.
            if (String.IsNullOrEmpty(m_lastSelectedPrePosition) || !d.KeyExists(m_lastSelectedPrePosition))
            {
                // Puts the placeholder entry first, with a separator only if real entries follow,
                // e.g. "-1=Please select...|0=Pre-position 1". OnPrePositionChanged later removes
                // everything up to the first "|".
                sb.Insert(0, tr("-1=Please select...") + (sb.Length > 0 ? "|" : ""));
                GetSlave(CIDs.PrePosition).SetAttribute("valuemap", sb.ToString());
                GetSlave(CIDs.PrePosition).ValueString = "-1";
                GetSlave(CIDs.Name).ValueString = "";
                GetSlave(CIDs.AutomaticExposureArea).ValueString = "0";
                GetSlave(CIDs.Autofocus).ValueString = "0";
                GetSlave(CIDs.DayNearLimit).ValueString = "10";
                GetSlave(CIDs.NightNearLimit).ValueString = "10";
            }
            else
            {
                GetSlave(CIDs.PrePosition).SetAttribute("valuemap", sb.ToString());
                GetSlave(CIDs.PrePosition).ValueString = m_lastSelectedPrePosition;
                // Loads the settings again for the restored selection, the same way a user choice
                // would.
                OnPrePositionChanged();
            }
        }

        /// <summary>
        /// Fills the seven setting controls from the replies of the third stage. Each control is
        /// reset and told to expect one value per device. For each device, a container that reports
        /// MultipleValue marks the control as mixed; otherwise its single value is added.
        /// </summary>
        private void SetSelectedPrePositionValues()
        {
            foreach (IDynControl c in GetSlaves2(CIDs.AutomaticExposureArea, CIDs.FocusSpotMode, CIDs.Autofocus, CIDs.DayNearLimit, CIDs.NightNearLimit, CIDs.VisibleLightMode, CIDs.VisibleLightIntensity))
            {
                c.Reset();
                c.RequestCount = m_devices.Count();
            }
            foreach (ValueCollection vc in m_deviceValueCollection.Values)
            {
                if (vc.AutoExposureSpotMode.MultipleValue)
                {
                    GetSlave(CIDs.AutomaticExposureArea).MultipleValue = true;
                }
                else
                {
                    GetSlave(CIDs.AutomaticExposureArea).AddValue(null, vc.AutoExposureSpotMode.Value);
                }
                if (vc.FocusSpotMode.MultipleValue)
                {
                    GetSlave(CIDs.FocusSpotMode).MultipleValue = true;
                }
                else
                {
                    GetSlave(CIDs.FocusSpotMode).AddValue(null, vc.FocusSpotMode.Value);
                }
                if (vc.FocusMode.MultipleValue)
                {
                    GetSlave(CIDs.Autofocus).MultipleValue = true;
                }
                else
                {
                    GetSlave(CIDs.Autofocus).AddValue(null, vc.FocusMode.Value);
                }
                if (vc.DayNearFocusLimit.MultipleValue)
                {
                    GetSlave(CIDs.DayNearLimit).MultipleValue = true;
                }
                else
                {
                    GetSlave(CIDs.DayNearLimit).AddValue(null, vc.DayNearFocusLimit.Value);
                }
                if (vc.NightNearFocusLimit.MultipleValue)
                {
                    GetSlave(CIDs.NightNearLimit).MultipleValue = true;
                }
                else
                {
                    GetSlave(CIDs.NightNearLimit).AddValue(null, vc.NightNearFocusLimit.Value);
                }
                if (vc.VisibleLightMode.MultipleValue)
                {
                    GetSlave(CIDs.VisibleLightMode).MultipleValue = true;
                }
                else
                {
                    GetSlave(CIDs.VisibleLightMode).AddValue(null, vc.VisibleLightMode.Value);
                }
                if (vc.VisibleLightIntensity.MultipleValue)
                {
                    GetSlave(CIDs.VisibleLightIntensity).MultipleValue = true;
                }
                else
                {
                    GetSlave(CIDs.VisibleLightIntensity).AddValue(null, vc.VisibleLightIntensity.Value);
                }
            }
            // Runs last so the rectangle is loaded according to the exposure-area value just
            // shown.
            LoadAutoExposureSpotRegion();
        }

        /// <summary>
        /// FocusSpotMode is not in this list; its visibility is controlled by
        /// EnableAutoExposureSpotControls instead.
        /// </summary>
        private void EnableControls(bool enabled)
        {
            foreach (IDynControl c in GetSlaves2(CIDs.Name
                                                , CIDs.AutomaticExposureArea
                                                , CIDs.Autofocus 
                                                , CIDs.DayNearLimit
                                                , CIDs.NightNearLimit
                                                , CIDs.VisibleLightMode
                                                , CIDs.VisibleLightIntensity))
            {
                c.AlwaysDisabled = !enabled; //AlwaysDisabled as Enabled is reverse logic
            }
        }

        /// <summary>
        /// The focus-spot control and the polygon list are shown only when the exposure-area
        /// control holds 1; any other value, including the "0" that InitGUI sets as default, hides
        /// them.
        /// </summary>
        private void EnableAutoExposureSpotControls()
        {
            int autoExpPosActive = GuardedConvert.ToInt16(GetSlave(CIDs.AutomaticExposureArea).ValueString);
            GetSlave(CIDs.FocusSpotMode).Visible = autoExpPosActive == 1;
            IControlManager im = GetSlave(CIDs.PolygonEditor) as IControlManager;
            if (im != null)
            {
                im.GetSlave("Polygons").Visible = autoExpPosActive == 1;
            }

        }

        /// <summary>
        /// Returns true only when there are queued edits, the user answers Yes, and the parent's
        /// save is started. No edits or a No answer returns false, and the queued edits are left as
        /// they are.
        /// </summary>
        private bool ShallSaveValues()
        {
            if (m_deviceValueCollection.ChangedControls.Count == 0)
            {
                return false;
            }
            
            System.Windows.Forms.DialogResult res = TopMostMessageBox.Show(tr("Settings for pre-position contain unsaved changes.") + "\n" + FormsDynTabPage.InfoText.DoYouWantToSave, FormsDynTabPage.InfoText.Warning, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning);
            if (res != System.Windows.Forms.DialogResult.Yes)
            {
                return false;
            }

            Info.IDynParentControl.SaveValues(null);
            return true;
        }

        /// <summary>
        /// Drops the placeholder entry once a real pre-position is chosen, copies the entry's text
        /// into the name field, enables editing and starts loading the settings for that
        /// pre-position.
        /// </summary>
        private void OnPrePositionChanged()
        {
            string PPString = GetSlave(CIDs.PrePosition).Get("valuemap").ToString();
            if (PPString.Contains("-1"))
            {
                // The placeholder is always inserted first, so cutting at the first separator
                // removes only that entry; with no separator, nothing is removed.
                int index = PPString.IndexOf("|");
                if (index > 0)
                {
                    GetSlave(CIDs.PrePosition).SetAttribute("valuemap", PPString.Substring(index + 1));
                }
            }
            GetSlave(CIDs.Name).ValueString = GetSlave(CIDs.PrePosition).Get("selectedtext").ToString();
            EnableControls(true);
            LoadPrePositionValues();
        }

        //--------------------------------------------------------------------------
        public override void LoadValues()
        {
            // Without target devices nothing is loaded, and the page keeps its current state.
            if (this.Info.IDynParentControl.IResourceView.Targets.Devices == null)
            {
                return;
            }

            // Reset sets m_loadStage back to Prepositions, so the replies to the reads below are
            // handled by the first stage of OnValuesLoaded.
            Reset();

            BeginLoad(0);

            m_devices.Clear();
            // Editing stays off until a pre-position is chosen, because saved edits need a
            // pre-position instance.
            EnableControls(false);
            EnableAutoExposureSpotControls();

            foreach (IDevice o in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                m_devices.Add(o);
            }
            // Two counted reads per device; with three devices, m_requestCount grows by 6.
            foreach (IDevice device in m_devices)
            {
                m_requestCount++; device.ReadBiComValue("bicom:0006200084a", GetValueOptions("bicom:0006200084a"));

                m_requestCount++; device.ReadBiComValue("bicom:0004041201us", GetValueOptions("bicom:0004041201us"));
            }

            EndLoad();
        }

        /// <summary>
        /// ReceivedCount is cleared at every stage switch so the next batch is counted from zero.
        /// The PrepositionTitle stage does not change m_loadStage itself; LoadPrePositionValues
        /// sets it to SelPrePositionValues when a pre-position is selected.
        /// </summary>
        protected override void OnValuesLoaded()
        {
            ReceivedCount = 0;
            switch (m_loadStage)
            {
                case LoadStageEn.Prepositions:
                    m_loadStage = LoadStageEn.PrepositionTitle;
                    LoadPrePositionTitle();
                    break;
                case LoadStageEn.PrepositionTitle:
                    InitGUI();
                    break;
                case LoadStageEn.SelPrePositionValues:
                    SetSelectedPrePositionValues();
                    break;
            }
        }
        /// <summary>
        /// Reads one title per pre-position that each device reports as set. IntTag(n) passes the
        /// instance back with the reply, and AddValue uses it as the key in PrePositionTitle.
        /// </summary>
        private void LoadPrePositionTitle()
        {
            BeginLoad(0);

            foreach (var kv in m_deviceValueCollection)
            {
                foreach (int n in kv.Value.PrePosition.PrePositionSetList)
                {
                    m_requestCount++;
                    kv.Key.ReadBiComValue(BiComValue.SetIdInstance("bicom:0006200201s", n), GetValueOptions("bicom:0006200201s").IntTag(n));
                }
            }
            EndLoad();
        }
        /// <summary>
        /// Reads the seven settings of the selected pre-position from every device. m_loadStage is
        /// set before the index check, so the replies are handled by the SelPrePositionValues
        /// stage.
        /// </summary>
        private void LoadPrePositionValues()
        {
            BeginLoad(0);
            m_loadStage = LoadStageEn.SelPrePositionValues;
            bool firstRequest = false;
            // A negative index means nothing real is selected, e.g. when the placeholder -1 is
            // chosen.
            int index = CurrentPrePositionIndex;
            if ( index < 0)
            {
                return;
            }
            foreach (var kv in m_deviceValueCollection)
            {
                // Old values are cleared before the new reads, so a container holds only replies
                // for the current pre-position.
                kv.Value.ClearSelValues();
                if ( !firstRequest)
                {
                    firstRequest = true;
                    //only first request (for device) commits dirty BiComs. that's why use null option
                    kv.Key.ReadBiComValue(BiComValue.SetIdInstance("bicom:0006200081a", index), GetValueOptions(null));
                }
                // These seven reads are counted, while the first read above is not. Each read is
                // tagged with the index, and AddValue sends each reply to the container of the
                // same bicom id.
                m_requestCount++; kv.Key.ReadBiComValue(BiComValue.SetIdInstance("bicom:0006200901us", index), GetValueOptions("bicom:0006200901us").IntTag(index));
                m_requestCount++; kv.Key.ReadBiComValue(BiComValue.SetIdInstance("bicom:0006500501us", index), GetValueOptions("bicom:0006500501us").IntTag(index));
                m_requestCount++; kv.Key.ReadBiComValue(BiComValue.SetIdInstance("bicom:0006500601us", index), GetValueOptions("bicom:0006500601us").IntTag(index));
                m_requestCount++; kv.Key.ReadBiComValue(BiComValue.SetIdInstance("bicom:0006500A01us", index), GetValueOptions("bicom:0006500A01us").IntTag(index));
                m_requestCount++; kv.Key.ReadBiComValue(BiComValue.SetIdInstance("bicom:0006500C01us", index), GetValueOptions("bicom:0006500C01us").IntTag(index));

                m_requestCount++; kv.Key.ReadBiComValue(BiComValue.SetIdInstance("bicom:0006500101us", index), GetValueOptions("bicom:0006500101us").IntTag(index));
                m_requestCount++; kv.Key.ReadBiComValue(BiComValue.SetIdInstance("bicom:0006500201us", index), GetValueOptions("bicom:0006500201us").IntTag(index));
            }
            EndLoad();
        }
        /// <summary>
        /// Points the polygon editor's parser at the selected pre-position's instance. The
        /// rectangle is loaded from the device only while the exposure-area control holds "1"; in
        /// any other case the editor is cleared.
        /// </summary>
        private void LoadAutoExposureSpotRegion()
        {
            int index = CurrentPrePositionIndex;
            if (index < 0)
            {
                return;
            }

            EnableAutoExposureSpotControls();
            foreach (var kv in m_deviceValueCollection)
            {
                PolygonEditorControlManager<FormsPolygonEditor> pecm = GetSlave(CIDs.PolygonEditor) as PolygonEditorControlManager<FormsPolygonEditor>;
                if (pecm != null && pecm.DControl != null)
                {
                    ExposureAreaParser ep = pecm.DControl.PolygonParser as ExposureAreaParser;
                    if (ep != null)
                    {
                        ep.Index = index;
                    }
                    if (GetSlave(CIDs.AutomaticExposureArea).ValueString == "1")
                    {
                        // Loading is allowed for this one call only and then blocked again, so the
                        // editor loads only when this method asks it to.
                        pecm.LoadValuesEnabled = true;
                        pecm.LoadValues();
                        pecm.LoadValuesEnabled = false;
                    }
                    else
                    {
                        pecm.DControl.ClearAll();
                    }
                }
            }
        }

        /// <summary>
        /// Selected key from the selector as a number. An empty value gives -1, so callers can skip
        /// any negative result as no selection.
        /// </summary>
        private int CurrentPrePositionIndex
        {
            get
            {
                string index = GetSlave(CIDs.PrePosition).ValueString;
                if (String.IsNullOrEmpty(index))
                {
                    return -1;
                }
                return GuardedConvert.ToInt32(index);
            }
        }

        /// <summary>
        /// Writes every queued edit to every device, at the instance of the last chosen
        /// pre-position. With no queued edits, the save is reported as done at once.
        /// </summary>
        public override void SaveValues()
        {
            BeginSave();
            var changedValues = m_deviceValueCollection.ChangedControls.Values;
            if (changedValues.Count == 0)
            {
                SendEventValueSaved();
                return;
            }

            if (String.IsNullOrEmpty(m_lastSelectedPrePosition))
            {
                return;
            }
            // The stored key is used, not the selector's current text, so the edits go to the
            // pre-position they were made on.
            int n = GuardedConvert.ToInt32(m_lastSelectedPrePosition);
            if (n < 0)
            {
                return;
            }

            foreach (var kv in m_deviceValueCollection)
            {
                foreach (ChangedControl cc in changedValues)
                {
                    switch (cc.ControlId)
                    {
                        case CIDs.Name:
                            m_requestCount++; kv.Key.WriteBiComValue(BiComValue.SetIdInstance("bicom:0006200201s", n), cc.Value, GetValueOptions(null));
                            break;
                        case CIDs.AutomaticExposureArea:
                            m_requestCount++; kv.Key.WriteBiComValue(BiComValue.SetIdInstance("bicom:0006500A01us", n), GuardedConvert.ToUInt16(cc.Value), GetValueOptions(null));
                            break;
                        case CIDs.FocusSpotMode:
                            m_requestCount++; kv.Key.WriteBiComValue(BiComValue.SetIdInstance("bicom:0006500C01us", n), GuardedConvert.ToUInt16(cc.Value), GetValueOptions(null));
                            break;
                        case CIDs.Autofocus:
                            m_requestCount++; kv.Key.WriteBiComValue(BiComValue.SetIdInstance("bicom:0006200901us", n), GuardedConvert.ToUInt16(cc.Value), GetValueOptions(null));
                            break;
                        case CIDs.DayNearLimit:
                            // Near limits are parsed as decimals and truncated toward zero before
                            // the UInt16 cast, e.g. "12.7" is written as 12.
                            m_requestCount++; kv.Key.WriteBiComValue(BiComValue.SetIdInstance("bicom:0006500501us", n), (UInt16)Math.Truncate(GuardedConvert.ToDecimal(cc.Value)), GetValueOptions(null));
                            break;
                        case CIDs.NightNearLimit:
                            m_requestCount++; kv.Key.WriteBiComValue(BiComValue.SetIdInstance("bicom:0006500601us", n), (UInt16)Math.Truncate(GuardedConvert.ToDecimal(cc.Value)), GetValueOptions(null));
                            break;
                        case CIDs.VisibleLightMode:
                            m_requestCount++; kv.Key.WriteBiComValue(BiComValue.SetIdInstance("bicom:0006500101us", n), GuardedConvert.ToUInt16(cc.Value), GetValueOptions(null));
                            break;
                        case CIDs.VisibleLightIntensity:
                            m_requestCount++; kv.Key.WriteBiComValue(BiComValue.SetIdInstance("bicom:0006500201us", n), GuardedConvert.ToUInt16(cc.Value), GetValueOptions(null));
                            break;
                        // The rectangle is saved through the editor's own save path, and only if
                        // the editor reports a change.
                        case CIDs.PolygonEditor:
                            IDynControl peps = GetSlave(CIDs.PolygonEditor);
                            if (peps.IsValueChanged)
                            {
                                peps.SaveValues();
                            }
                            break;
                    }                    
                }
            }
            EndSave();
        }

        //--------------------------------------------------------------------------
        public override void Reset()
        {
            base.Reset();
            m_deviceValueCollection.Clear();
            m_loadStage = LoadStageEn.Prepositions;
        }
        //--------------------------------------------------------------------------
        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            // Replies without options, device, tag or value are dropped and are not counted as
            // received.
            if (vo == null || vo.Device == null || vo.Tag == null || val == null)
            {
                return;
            }

            // Gets the collection for the replying device, creating it on its first reply, so
            // every device keeps its values apart.
            ValueCollection dv = m_deviceValueCollection.CreateAddValueCollection(vo.Device);

            switch (vo.Tag.ToString())
            {
                case "bicom:0006200084a": //PP general info (position name, type of position
                    byte[] arr = (byte[])val;
                    // Arrays shorter than 16 bytes are not stored, but the reply still counts as
                    // received because the case only breaks.
                    if (arr.Length >= 16)
                    {
                        dv.PrePosition.SetPrePosition(arr);
                    }
                    break;
                case "bicom:0006200201s":
                    // An empty title or one starting with NUL gets a generated name from the
                    // instance, e.g. iTag 0 gives "Pre-position 1". Dictionary.Add throws if the
                    // same instance arrives twice before the collection is cleared.
                    if (val.ToString().Length > 0 && !val.ToString().StartsWith("\0"))
                    {
                        dv.PrePositionTitle.Add(vo.iTag, val.ToString());
                    }
                    else
                    {
                        dv.PrePositionTitle.Add(vo.iTag, String.Format(tr("Pre-position {0}"), vo.iTag + 1));
                    }
                    break;
                case "bicom:0004041201us":
                    UInt16 conVal = (UInt16)val;
                    // Only the values 3, 4 and 5 set WhiteLight; any other value clears it.
                    dv.WhiteLight = conVal == 3 || conVal == 4 || conVal == 5;
                    break;
                case "bicom:0006200901us":
                    // Unboxing with (UInt16) needs a boxed UInt16 exactly; a value of any other
                    // type throws InvalidCastException.
                    dv.FocusMode.Value = (UInt16)val;
                    break;
                case "bicom:0006500501us":
                    dv.DayNearFocusLimit.Value = (UInt16)val;
                    break;
                case "bicom:0006500601us":
                    dv.NightNearFocusLimit.Value = (UInt16)val;
                    break;
                case "bicom:0006500A01us":
                    dv.AutoExposureSpotMode.Value = (UInt16)val;
                    break;
                case "bicom:0006500C01us":
                    dv.FocusSpotMode.Value = (UInt16)val;
                    break;
                case "bicom:0006500101us":
                    dv.VisibleLightMode.Value = (UInt16)val;
                    break;
                case "bicom:0006500201us":
                    dv.VisibleLightIntensity.Value = (UInt16)val;
                    break;
                // Unknown tags return before counting, so they do not move the load toward
                // completion.
                default:
                    return;
            }
            // Each accepted reply counts once, and CheckReceiveStatus then checks the count
            // against the requests.
            ReceivedCount++;
            CheckReceiveStatus();
        }
        private static string tr(string text)
        {
            // Looks up the text in the translation context of this class name, so every string
            // here shares one context.
            return Translator.Translate("CmPrePositionSettings", text);
        }
        public override ClassInfo ClassInfo
        {
            get
            {
                return GetClassInfo();
            }
        }
        static ClassInfo m_classInfo;
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new CmPrePositionSettings();
        }
        public static IDynControl CreateDynControlParams()
        {
            return new CmPrePositionSettings();
        }

        /// <summary>
        /// Creates the class description on first use and returns the same instance afterwards.
        /// Desktop and web creation both use CreateDynControl.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                //---- must set ----------
                m_classInfo.SetName("CmPrePositionSettings");
                m_classInfo.SetProperties(DCProperties.CoverGroupOnError);
                m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
                m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
            }
            return m_classInfo;
        }


        /// <summary>
        /// Converts the exposure rectangle of one pre-position between the device's 8-byte value
        /// and the single polygon in the editor. Load and Save each send one request, and Resp
        /// finishes it.
        /// </summary>
        public class ExposureAreaParser : PolygonParser
        {
            /// <summary>
            /// Starts at the bicom id without an instance; setting Index replaces it with the id
            /// for one pre-position, and LoadAutoExposureSpotRegion does that before each load.
            /// </summary>
            private string Command = "bicom:0006500B01as";
            public int Index
            {
                set
                {
                    Command = BiComValue.SetIdInstance("bicom:0006500B01as", value);
                }
            }
            public ExposureAreaParser()
            {
                // The editor is limited to one rectangle of four nodes, and only one shape can be
                // selected, matching the single rectangle the device value holds.
                m_rectMode = true;
                m_singleSelectionMode = true;
                m_maxNodes = 4;
                m_maxPolyCount = 1;
                m_convexOnly = false;
            }

            public override PolygonEditor.Mode Mode { get { return PolygonEditor.Mode.ExposureArea; } }

            public override IEnumerable<KeyValuePair<uint, ModeDescriptor>> Modes { get { return Enumerable.Empty<KeyValuePair<uint, ModeDescriptor>>(); } }
            public override string SupportedModes { get { return string.Empty; } }

            /// <summary>
            /// Stores the new polygon in the editor under its id, replacing any polygon already
            /// there.
            /// </summary>
            public override void Add(byte id, List<VertexUShort> veritices, PolygonEditor editor)
            {
                Polygon polygon = new Polygon(id, veritices, false);
                editor[id] = polygon;
            }

            /// <summary>
            /// Factor between device units and editor units: 32768 / 10000 = 3.2768, so device 5000
            /// becomes editor 16384.
            /// </summary>
            float scale = 32768 / 10000.0f;
            /// <summary>
            /// Keeps the callback, camera line, device and editor for Resp, expects exactly one
            /// reply and reads the rectangle for the current instance.
            /// </summary>
            public override void Load(IDevice device, UInt16 cameraLine, Callback loaded, PolygonEditor editor)
            {
                if (device == null || editor == null)
                {
                    throw new ArgumentNullException();
                }

                finished = loaded;
                camera = cameraLine;
                m_device = device;
                m_editor = editor;

                m_toDo = 1;
                editor.SelectedPolygonIndex = 0;
                device.ReadBiComValue(Command, GetValueOptions(null));
            }

            /// <summary>
            /// Reports failure through the callback, without writing, when the editor has no
            /// polygon or the first polygon has fewer than four vertices. Otherwise it writes that
            /// polygon as 8 bytes and expects one reply.
            /// </summary>
            public override void Save(IDevice device, UInt16 cameraLine, Callback saved, PolygonEditor editor)
            {
                if (device == null || editor == null)
                {
                    throw new ArgumentNullException();
                }

                finished = saved;
                camera = cameraLine;
                if (editor == null || editor.Values == null || editor.Values.Count == 0 || editor.Values.FirstOrDefault().Vertices.Count < 4)
                {
                    if (saved != null)
                    {
                        saved(false, GetErrorReason());
                    }
                    return;
                }
                m_toDo = 1;
                device.WriteBiComValue(Command, ToByteArray(editor.Values.FirstOrDefault()), GetValueOptions(null));
            }

            /// <summary>
            /// Errors and write replies only update the counters. A read reply is parsed into
            /// polygon 0, which the editor shows. CheckIO then checks these counters against the
            /// expected count.
            /// </summary>
            protected override void Resp(string id, object val, ValueOptions vo)
            {
                if (vo.Error)
                {
                    m_error++;
                }
                else if (!vo.IsReadOperation)
                {
                    m_finished++;
                }
                else
                {
                    m_finished++;

                    int offset = 0;
                    m_editor[0] = CreatePolygon(val as byte[], ref offset);
                }
                CheckIO();
            }

            /// <summary>
            /// Reads four UInt16 values at offsets 0, 2, 4 and 6 as two opposite corners and
            /// ignores start. An all-zero value, taken as never set, becomes the default rectangle
            /// 2000..8000 in both axes.
            /// </summary>
            protected override Polygon CreatePolygon(byte[] arr, ref int start)
            {
                ushort x = Utils.ToUInt16(arr, 0);
                ushort y = Utils.ToUInt16(arr, 2);
                ushort x1 = Utils.ToUInt16(arr, 4);
                ushort y1 = Utils.ToUInt16(arr, 6);

                if (arr.All(b => b == 0))
                {
                    y = x = 2000;
                    y1 = x1 = 8000;
                }

                // Scaling truncates toward zero: 2000 × 3.2768 = 6553.6 gives 6553, and 8000 gives
                // 26214.
                x = (ushort)(scale * x);
                y = (ushort)(scale * y);
                x1 = (ushort)(scale * x1);
                y1 = (ushort)(scale * y1);

                // Corners go around the rectangle, so vertices 0 and 2 are the opposite corners
                // that ToByteArray reads back.
                Polygon polygon = new Polygon(0, new List<VertexUShort>()
                {
                    new VertexUShort(x, y),
                    new VertexUShort(x1, y),
                    new VertexUShort(x1, y1),
                    new VertexUShort(x, y1)
                },
                RectMode);

                polygon.Properties["PolygonColor"] = "3300FF00";

                // The parser follows edits to the polygon's properties through OnPropertyChanged.
                polygon.PropertyChanged += OnPropertyChanged;
                return polygon;
            }

            /// <summary>
            /// Uses vertices 0 and 2 as opposite corners and returns null when there are fewer than
            /// three vertices. Dividing by scale and truncating loses a unit on round trips, e.g.
            /// 6553 / 3.2768 = 1999.8 is written as 1999, not 2000.
            /// </summary>
            protected override byte[] ToByteArray(Polygon polygon)
            {
                if (polygon.Vertices.Count < 3)
                {
                    return null;
                }
                byte[] arr = new byte[8];
                ushort x = polygon.Vertices[0].X;
                ushort y = polygon.Vertices[0].Y;
                ushort x1 = polygon.Vertices[2].X;
                ushort y1 = polygon.Vertices[2].Y;
                x = (ushort)(x / scale);
                y = (ushort)(y / scale);
                x1 = (ushort)(x1 / scale);
                y1 = (ushort)(y1 / scale);
                // Reversing BitConverter's bytes writes each value in the byte order opposite to
                // the host's, which is big-endian on a little-endian machine.
                Buffer.BlockCopy(BitConverter.GetBytes(x).Reverse().ToArray(), 0, arr, 0, 2);
                Buffer.BlockCopy(BitConverter.GetBytes(y).Reverse().ToArray(), 0, arr, 2, 2);
                Buffer.BlockCopy(BitConverter.GetBytes(x1).Reverse().ToArray(), 0, arr, 4, 2);
                Buffer.BlockCopy(BitConverter.GetBytes(y1).Reverse().ToArray(), 0, arr, 6, 2);
                return arr;
            }
        }
    }
}
