/*
 * Runs the manual video content analysis (VCA) part of a video tab page. It binds the layout's
 * analysis type, tracking parameter, scenario, pre-position and aggregation controls and the load,
 * save and reset buttons, then fills them from device values and from the parsed VCA
 * configuration. Init resets state, and LoadValuesInitial sends requests while counting how many
 * answers to expect. AddValue stores each answer, and CheckReceive, once the counts match, builds
 * the pre-position, scenario and analysis lists and parses the configuration. User edits set
 * m_changed, and SaveValues or the reset, scenario and pre-position actions write values per
 * camera. Each write is tracked by a Handler that counts responses, and a MultipleResponseInvoker
 * fires its completion callback once every handler is done. VcaStateChanged re-parses the
 * configuration after the device syncs, and Kill detaches the event handlers and drops the parent,
 * after which most members return early.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.RcpPlus;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.Util;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    /// <summary>
    /// The owning tab page drives this class through Init, AddValue, ValueWritten, MessageReceived,
    /// VcaStateChanged, SaveValues and CheckValues, and ends it with Kill and Dispose. The
    /// constructor reads the parent's VCAControl, SharedSettings and DeviceValueContainer without
    /// null checks, so the parent must be fully set up before construction.
    /// </summary>
    public class ViprocModeControlManual : IViprocModeControl, IDisposable
    {
        /// <summary>
        /// The owning tab page. Kill sets it to null, and nearly every method copies it into a
        /// local and returns when it is null, so device callbacks that arrive after Kill do
        /// nothing.
        /// </summary>
        private Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.TabPageVideo m_parent = null;

        private bool m_enabled = true;
        /// <summary>
        /// The effective enable state combines the flag set through AlwaysDisabled with the
        /// parent's lock. The controls are editable only while this client holds the lock
        /// (LockedByMe), even when m_enabled is true.
        /// </summary>
        private bool Enabled
        {
            get
            {
                return m_enabled && m_parent.LockState == LockState.LockedByMe;
            }
            set
            {
                m_enabled = value;
            }
        }

        /// <summary>
        /// Constructor flags that decide which rows are shown. They are fixed at construction and
        /// read by the Visible setter, InitViprocScene and the load and save paths.
        /// </summary>
        private bool m_showPrePosition;
        private int m_id;
        /// <summary>
        /// Raw byte values as held on the device. The slider shows m_aggregationTime divided by 10,
        /// so a stored 50 appears as 5.
        /// </summary>
        private Byte m_aggregationTime;
        private Byte m_motionDebounceTime;

        /// <summary>
        /// Stays true only while the constructor runs. VcaStateChanged ignores state changes raised
        /// during that window.
        /// </summary>
        private bool m_init;
        /// <summary>
        /// Set once LoadVcaConfig has parsed a configuration and cleared by Reset. CheckReceive
        /// uses it to avoid parsing the configuration a second time.
        /// </summary>
        private bool m_vcaConfigFinished;
        /// <summary>
        /// When true, the next SyncedAndEnabled state makes VcaStateChanged reload the whole tab
        /// page instead of re-parsing. LoadValuesInitial clears it.
        /// </summary>
        private bool m_reload;
        /// <summary>
        /// Left true by LoadValuesInitial only when no target camera's firmware compares below the
        /// tested version. SetIVAPro uses it to choose between two default PPE scripts.
        /// </summary>
        private bool m_fw940103 = false;

        /// <summary>
        /// Set by Kill. CheckReceive, MessageReceived, UpdateConfiguration and the combo handlers
        /// check it and return once it is set.
        /// </summary>
        private bool m_kill;
        /// <summary>
        /// Dirty flag set by user edits, by SetIVAPro and by a file load. SaveValues reads and
        /// clears it to decide whether to upload the configuration, and CheckValues and IsValidData
        /// read it.
        /// </summary>
        private bool m_changed;
        /// <summary>
        /// Set only when a configuration loaded from file is a motion configuration. It is one of
        /// the two conditions under which SaveValues writes the motion debounce time.
        /// </summary>
        private bool m_isLoaded;
        /// <summary>
        /// Decided in the constructor. It gates the aggregation slider and every aggregation and
        /// debounce time request and write.
        /// </summary>
        private bool m_showAggDebounceTime;
        /// <summary>
        /// These three are read from the resource view in LoadValuesInitial as the string "True".
        /// m_hasIVAPacks switches InitDetectorType and the analysis type handler to the IVA pack
        /// mode, which adds the tracking parameter combo; the other two add the Ship tracking (3D)
        /// and Appearance Search (3D) entries.
        /// </summary>
        private bool m_hasIVAPacks;
        private bool m_hasShipTracking3D;
        private bool m_hasAppearanceTracking3D;

        /// <summary>
        /// Value IDs for the requests and writes. AddValue and ValueWritten compare them with the
        /// incoming id after RcppUtil has converted its camera part, so each constant must match
        /// that converted form.
        /// </summary>
        private const string ViprocDllName = "rcpp:08041030n0";
        private const string ViprocDllNameList = "rcpp:08081030n0";
        private const string ViprocDefault = "rcpp:0CBB0130n0";
        private const string ViprocDefaultList = "rcpp:0CBA1030n0";
        private const string ViprocScene = "rcpp:0A3B0830n0";
        private const string ViprocTaggedConfig = "rcpp:0A420C30n0";
        private const string VcdOperatorParams = "rcpp:0A1B0C30n0";
        private const string ViprocParams = "rcpp:08020C30n0";
        private const string ViprocAlarmMask = "rcpp:0A230C30n0";
        private const string ViprocAlarmAggregationTime = "rcpp:0ACA0130n0";
        private const string ViprocMotionDebounceTime = "rcpp:0ACB0130n0";
        private const string ViprocDetectorParams = "rcpp:0C960C30n0";

        /// <summary>Tag and block numbers in the VCA configuration.</summary>
        private static class Ids
        {
            /// <summary>
            /// Numbers passed to GetTag, GetContainer and RemoveTag on configuration objects. They
            /// are taken from VcaConfiguration and VcaConfigTag so they follow those types.
            /// </summary>
            public const uint DetectorParamsContainer = VcaConfiguration.DetectorParamsId;
            public const uint SodSampleCollection = (uint)VcaConfigTag.TagEnum.SodSampleCollection;
            public const uint TrackingSettings = (uint)VcaConfigTag.TagEnum.TrackingSettings;
        }

        /// <summary>Tag codes of the device values above.</summary>
        private static class Opcodes
        {
            /// <summary>
            /// Codes passed to IDevice.GetDeviceValue in the write callbacks to read back what the
            /// device stored for a camera. DoubleCounter is the one read after a motion debounce
            /// time write.
            /// </summary>
            public const ushort AlarmMask = 0x0A23;
            public const ushort AlarmAggregationTime = 0x0ACA;
            public const ushort DoubleCounter = 0x0ACB;
        }

        /// <summary>
        /// Load phases. LoadValuesInitial sets Initial, CheckReceive moves to InitialInit while it
        /// builds the lists and then to Done, and VcaStateChanged only re-parses the configuration
        /// once the phase is Done.
        /// </summary>
        private enum LoadValuesMode { Unknown, Initial, InitialInit, Done };
        private LoadValuesMode m_loadValuesMode = LoadValuesMode.Unknown;
        /// <summary>
        /// Answer counting for the initial load. LoadValuesInitial raises m_valuesToReceive before
        /// each request, AddValue raises m_receivedCount for each recognised answer, and
        /// CheckReceive acts when the two are equal.
        /// </summary>
        private int m_receivedCount = 0;
        private int m_valuesToReceive = 0;
        /// <summary>
        /// Set while this code fills or sets a combo itself. The valueChanged handlers check them
        /// so that programmatic changes do not open confirmation dialogs or trigger writes.
        /// </summary>
        private bool m_comboBoxViprocSceneLocked = false;
        private bool m_comboBoxViprocDllNameLocked = false;

        /// <summary>
        /// Analysis module names reported by every device, built as an intersection in
        /// InitDetectorType. Its count decides whether the analysis type and tracking combos offer
        /// a real choice, so InitDetectorType must run before CheckEnaleConditionAnalysisType.
        /// </summary>
        private HashSet<string> dllnames;

        /// <summary>
        /// False while LoadValuesInitial is still sending requests. An answer that arrives early
        /// then cannot make the counts match before every request has been added to
        /// m_valuesToReceive.
        /// </summary>
        private bool m_sendRequestDone = true;

        /// <summary>
        /// One raw list string per device answer. InitDetectorType and InitScenarioList keep only
        /// the entries common to all of them.
        /// </summary>
        private List<String> m_viprocDllNameList = new List<string>();
        private List<String> m_viprocDefaultList = new List<string>();

        /// <summary>
        /// The current alarm mask, taken from a device answer, from the parsed configuration or
        /// from a read-back after a write. Null means unknown, and the save paths then skip writing
        /// it.
        /// </summary>
        private ViprocAlarm m_viprocAlarmMask = null;
        /// <summary>
        /// Detector parameter container from a device answer, the parsed configuration or a loaded
        /// file. UpdateConfiguration may add sample data to it, and SaveValues removes that data
        /// again before writing.
        /// </summary>
        private IVcaConfiguration m_viprocDetectorParams = null;

        /// <summary>
        /// Configuration parsed from the tab page's Data.Config buffer. It is edited in place by
        /// the tracking and IVA handlers and by UpdateConfiguration, and it is uploaded by
        /// SaveValues; it stays null until the first successful parse.
        /// </summary>
        private VcaConfiguration m_configuration;
        /// <summary>
        /// Listens to the first target device for pre-position messages. It is used to finish a
        /// pre-position change after the device reports the scene as reached.
        /// </summary>
        private BiComConsumer m_bicomConsumer;

        /// <summary>
        /// Last accepted combo values. They restore a combo when the user declines a change and
        /// stop repeated notifications of the same value from acting twice.
        /// </summary>
        private string m_lastAnalysisType = "";
        private string m_lastTrackingMode = "";
        private string m_lastScene = "";

        /// <summary>
        /// Upload tracking: -1 idle, 1 while an upload is under way, 0 after UploadSucceeded.
        /// VcaStateChanged sends the value-saved event on the next SyncedAndEnabled state while it
        /// is 0, then sets it back to -1.
        /// </summary>
        private int m_waitForUploadConfigurationDone = -1;

        /// <summary>
        /// Updates the alarm status picture from device messages passed in through MessageReceived.
        /// </summary>
        private AlarmStateHandler m_alarmStateHandler;

        #region Controls

        /// <summary>
        /// Both are set from the same constructor argument, so the scenario rows and the algorithm
        /// type controls are shown or hidden together.
        /// </summary>
        private bool m_showAlgoType = true;
        private bool m_showScenario = true;

        /// <summary>
        /// Binds the controls by layout key, wires their valueChanged events (Kill removes them
        /// again), applies the enable state and visibility, and subscribes the BiCom consumer.
        /// m_init stays true for the whole constructor so VcaStateChanged ignores state changes
        /// raised meanwhile.
        /// </summary>
        public ViprocModeControlManual(Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.TabPageVideo parent, bool showPrePosition, int id, bool showAggregationTime, bool showAlgoType)
        {
            m_init = true;
            m_parent = parent;

            m_showScenario = showAlgoType;
            m_showAlgoType = showAlgoType;
            m_showPrePosition = showPrePosition;
            m_id = id;
            // The aggregation time is shown only if requested and no target camera's firmware
            // compares below the tested version; a single older camera hides it for all of them.
            if (showAggregationTime)
            {
                m_showAggDebounceTime = true;

                foreach (Camera cam in parent.VCAControl.SharedSettings.Targets.Cameras)
                {
                    if (VersionTools.IsFirmwareVersion(cam.Device.SWVersion, "<", "08000410"))
                    {
                        m_showAggDebounceTime = false;
                    }
                }
            } 
            else
            {
                m_showAggDebounceTime = false;
            }

            // GetControl returns a new, unattached instance for keys the layout lacks. The event
            // wiring and calls below therefore work without null checks, but such a control never
            // raises events.
            m_buttonScenarioApply = GetControl<DynImageButton>("ScenarioApply");
            m_buttonLoadSettings = GetControl<DynImageButton>("Load");
            m_buttonSaveSettings = GetControl<DynImageButton>("Save");
            m_buttonDefault = GetControl<DynImageButton>("Reset");
            m_alarmStatus = GetControl<DynPictureBox>("AlarmStatus");
            m_prePosition = GetControl<DynComboBox>("PrePosition");
            m_comboBoxAnalysisType = GetControl<DynComboBox>("AnalysisType");
            m_comboBoxTrackingParameter = GetControl<DynComboBox>("TrackingParameters");
            m_comboBoxScenario = GetControl<DynComboBox>("VCATemplateScenario");
            m_sliderAggregationTime = GetControl<DynSlider>("AggregationTime");

            // Add event handler
            m_comboBoxAnalysisType.valueChanged += this.m_comboBoxAnalysisType_SelectedIndexChanged;
            m_comboBoxTrackingParameter.valueChanged += this.m_comboBoxTrackingParameter_SelectedIndexChanged;
            m_comboBoxScenario.valueChanged += this.m_comboBoxScenario_SelectedIndexChanged;
            m_prePosition.valueChanged += this.m_comboBoxViprocScene_SelectedIndexChanged;
            m_buttonDefault.valueChanged += this.m_buttonDefault_Click;
            m_buttonScenarioApply.valueChanged += this.m_buttonScenarioApply_Click;
            m_buttonLoadSettings.valueChanged += this.m_buttonLoadSettings_Click;
            m_buttonSaveSettings.valueChanged += this.m_buttonSaveSettings_Click;
            // The slider expects one value per entry of the parent's device value container, which
            // replaces the camera count that GetControl set.
            m_sliderAggregationTime.RequestCount = m_parent.DeviceValueContainer.Count;
            m_sliderAggregationTime.valueChanged += this.OnAggregationTimeChanged;

            // lastEnabled starts at -1, so this first call always applies the enable state to
            // every control.
            EnableConfiguration();

            // The alarm picture starts as OFF until MessageReceived delivers the first state for a
            // target camera.
            m_alarmStateHandler = new AlarmStateHandler();
            m_alarmStateHandler.LabelAlarm = m_alarmStatus;
            m_alarmStateHandler.SetAlarmLabel(AlarmStateHandler.State.OFF);
            m_alarmStateHandler.Init(parent.VCAControl.SharedSettings.Targets.Cameras);
            
            // Only the first target device is subscribed. Its scene-reached messages end the wait
            // that OnViprocSceneWritten starts after a pre-position write.
            m_bicomConsumer = new BiComConsumer((IDevice)parent.VCAControl.SharedSettings.Targets.Devices.FirstOrDefault(), parent.VCAControl.Info.Sync);

            // The Visible setter applies the per-row rules, so rows switched off by constructor
            // flags stay hidden even here.
            Visible = true;

            m_init = false;
        }

        /// <summary>
        /// Translates using this class's own context name, so every dialog and label text here
        /// shares one translation section.
        /// </summary>
        private string tr(string text)
        {
            return Translator.Translate("ViprocModeControlManual", text);
        }

        /// <summary>
        /// Looks up a layout control by key. A new T is returned when there is no parent or
        /// VCAControl, when the key is missing, or when the found control has no underlying
        /// Control; dynamic controls also get RequestCount set to the current number of target
        /// cameras.
        /// </summary>
        private T GetControl<T>(string key) where T : class, new()
        {
            if (m_parent == null || m_parent.VCAControl == null)
            {
                return new T();
            }

            Britetec.VidosLite.ConfigManager.DynLayout.IDynControl c = m_parent.VCAControl.GetSlave(key);
            T ct = c as T;
            // A slave of the wrong type also fails the cast and is replaced by a fresh instance,
            // not returned.
            if (ct == null || c.Control == null)
            {
                ct = new T();
            }

            if (ct is Britetec.VidosLite.ConfigManager.DynLayout.IDynControl)
            {
                (ct as Britetec.VidosLite.ConfigManager.DynLayout.IDynControl).RequestCount = this.Cameras().Count();
            }

            return ct;
        }

        /// <summary>
        /// Returns an empty sequence after Kill has cleared the parent, so counts taken from it
        /// become 0 instead of failing.
        /// </summary>
        private IEnumerable<Camera> Cameras()
        {
            if (m_parent == null)
            {
                return Enumerable.Empty<Camera>();
            }

            return m_parent.VCAControl.SharedSettings.Targets.Cameras.Cast<Camera>();
        }

        /// <summary>
        /// Built lazily on first use from the nine bound controls. m_buttonScenarioApply is not in
        /// the list, so the Visible setter and EnableConfiguration set it on their own.
        /// </summary>
        private IEnumerable<IDynControl> Controls()
        {

            if (m_controls == null)
            {
                m_controls = new List<IDynControl>
                    {
                        m_comboBoxAnalysisType, m_comboBoxTrackingParameter, m_comboBoxScenario, m_alarmStatus,
                        m_prePosition, m_buttonDefault, m_buttonLoadSettings, m_buttonSaveSettings, m_sliderAggregationTime
                    };
        
            }


            return m_controls;
        }

        public bool Visible
        {

            set
            {
                // Each row gets the requested visibility unless a constructor flag hides it: the
                // pre-position, scenario and aggregation rows can be forced off even when the
                // value is true.
                foreach (IDynControl ctrl in Controls())
                {
                    bool visible = value;

                    if (ctrl == m_prePosition && !m_showPrePosition)
                    {
                        visible = false;
                    }

                    if ((ctrl == m_buttonScenarioApply) || (ctrl == m_comboBoxScenario))
                    {
                        if (!m_showScenario)
                        {
                            visible = false;
                        }
                    }
                    
                    if (ctrl == m_sliderAggregationTime && !m_showAggDebounceTime)
                    {
                        visible = false;
                    }

                    m_parent.VCAControl.SetControlRowVisible(ctrl, visible);
                }
                
                // The apply button row is set from the scenario flag alone, independent of the
                // value passed in.
                m_parent.VCAControl.SetControlRowVisible(m_buttonScenarioApply, !m_showScenario);
            }
        }



        #endregion

        #region public functions

        /// <summary>
        /// Initial to check if vpoc_scene, viproc_index is supported
        /// </summary>
        public void Init()
        {
            // Reset must come first: it zeroes the counters and clears the lists that
            // LoadValuesInitial and the answers from its requests fill again.
            Reset();
            LoadValuesInitial();
        }

        /// <summary>
        /// Builds the pre-position combo from the first camera's stored scenes and selects the tab
        /// page's current scene. Without pre-positions it only reloads the layout; it stops early
        /// when the first camera has no container or no scene data.
        /// </summary>
        void InitViprocScene()
        {
            TabPageVideo tabpage = m_parent;

            if (tabpage == null)
            {
                return;
            }

            if (!m_showPrePosition)
            {
                tabpage.ReloadLayout(false);
                return;
            }

            DeviceValueContainer deviceValue = null;
            // Only the first target camera's scene list is used, even when several cameras are
            // targeted.
            ISubDevice cam = tabpage.VCAControl.SharedSettings.Targets.Cameras.First();
            DeviceValueKey key = new DeviceValueKey(cam.Device, cam.ID);
            if (!tabpage.DeviceValueContainer.TryGetValue(key, out deviceValue))
            {
                return;
            }

            if (deviceValue == null)
            {
                return;
            }

            if (deviceValue.ViprocScenes == null && deviceValue.ListOfViprocScenes == null)
            {
                return;
            }

            // The ready-made ViprocScenes dictionary is preferred. Otherwise one is built from
            // ListOfViprocScenes, labelling each entry from its Unicode value.
            Dictionary<int, string> scenes = deviceValue.ViprocScenes;
            if (scenes == null)
            {
                scenes = new Dictionary<int, string>();
                string label = "";
                foreach (KeyValuePair<int, TaggedValue> pair in deviceValue.ListOfViprocScenes.Values)
                {
                    // Scene ID 0 is rewritten to 256 on the stored tagged value itself, so the
                    // change persists for later reads and ID 0 stays free for "Off".
                    if (pair.Value.ID == 0)
                    {
                        pair.Value.ID = 256;
                    }

                    label = ConvertArray.ToStringFromUnicode(pair.Value.Value);

                    // An empty label or one starting with a null character gets a generated name;
                    // ID 7, for example, becomes "Pre-position 7" in the current language.
                    if (label.Length == 0 || label.StartsWith("\0"))
                    {
                        label = tr("Pre-position") + " " + pair.Value.ID.ToString(); ;
                    }

                    scenes.Add(pair.Value.ID, label);
                }
            }

            // The value map always starts with "0=Off", giving entries such as
            // "0=Off|3=Gate|5=Yard".
            StringBuilder sb = new StringBuilder(string.Format("0={0}", tr("Off")));
            int scene = 0;

            foreach (KeyValuePair<int, string> pair in scenes)
            {
                bool found = false;

                // A scene that the tab page already knows is listed only when it is the current
                // scene, which also becomes the selection. Scenes it does not know are always
                // listed, and key 0 is skipped because "Off" covers it.
                if (pair.Key != 0)
                {
                    if (tabpage.ContainsScene(pair.Key))
                    {
                        if (pair.Key == tabpage.CurrentScene)
                        {
                            scene = pair.Key;
                            found = true;
                        }
                    }
                    else
                    {
                        found = true;
                    }

                    if (found)
                    {
                        sb.Append("|");
                        sb.Append(string.Format("{0}={1}", pair.Key, pair.Value));
                    }
                }
            }
            
            m_prePosition.SetValueMap(sb.ToString());


            // Locked so that the programmatic selection below does not reach the scene handler and
            // its confirmation dialog.
            m_comboBoxViprocSceneLocked = true;
            
            if (m_prePosition.ValueString != scene.ToString())
            {
                // The layout is marked dirty when the combo was empty or when the selection
                // crosses between Off and a scene. For example, "0" to 3 compares true with false
                // and marks it dirty, while "2" to 3 compares false with false and does not.
                if (m_prePosition.ValueString == "" || ((m_prePosition.ValueString == "0") != (scene == 0)))
                {
                    tabpage.SetLayoutDirty();
                }
            }
            // m_lastScene keeps the selection so a declined change in the scene handler can
            // restore it.
            m_prePosition.ValueString = m_lastScene = scene.ToString();
            
            m_comboBoxViprocSceneLocked = false;

            tabpage.ReloadLayout(false);
        }

        /// <summary>
        /// Offers only the scenario names that every device reported. The rows stay hidden when
        /// there are no lists or when IVA packs are used.
        /// </summary>
        void InitScenarioList()
        {
            if ((m_viprocDefaultList == null) || (m_viprocDefaultList.Count == 0) || m_hasIVAPacks)
            {
                m_parent.VCAControl.SetControlRowVisible(m_buttonScenarioApply, false);
                m_parent.VCAControl.SetControlRowVisible(m_comboBoxScenario, false);

                return;
            }

            m_parent.VCAControl.SetControlRowVisible(m_comboBoxScenario, true);

            // For example, one device with "Indoor|Outdoor" and another with "Outdoor|Traffic"
            // leave only "Outdoor". The first entry is intersected with itself, which changes
            // nothing.
            String[] s = m_viprocDefaultList[0].Split("|".ToCharArray());
            HashSet<String> templateNames = new HashSet<String>(s);

            foreach (String s2 in m_viprocDefaultList)
            {
                s = s2.Split("|".ToCharArray());
                templateNames.IntersectWith(s);
            }
            
            String valueMap = "";

            // Empty names are dropped and the rest are joined with '|', in the HashSet's
            // enumeration order.
            foreach (String templateName in templateNames)
            {
                if (templateName != "")
                {
                    if (valueMap.Length > 0)
                    {
                        valueMap += "|";
                    }
                    valueMap += templateName;
                }
            }

            m_comboBoxScenario.SetValueMap(valueMap);
            UpdateScenarioList();
        }

        /// <summary>
        /// Gives the scenario combo one value per device container. 255 stands for no scenario,
        /// shows "Please select..." and disables the apply button; each added value also gets the
        /// warning status.
        /// </summary>
        void UpdateScenarioList()
        {
            m_comboBoxScenario.Reset();

            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
            {
                return;
            }

            // RequestCount equals the number of AddValue calls made by the loop below.
            m_comboBoxScenario.RequestCount = tabpage.DeviceValueContainer.Count;

            foreach (KeyValuePair<DeviceValueKey, DeviceValueContainer> pair in tabpage.DeviceValueContainer)
            {
                if (pair.Value.TemplateScenario == 255)
                {
                    m_comboBoxScenario.AddValue(null, "Please select...");
                    m_buttonScenarioApply.AlwaysDisabled = true;
                }
                else
                {
                    m_comboBoxScenario.AddValue(null, (object)pair.Value.TemplateScenario);
                }
                m_comboBoxScenario.SetStatus(ControlStatus.Warning, null);
            }
        }

        /// <summary>
        /// Builds the analysis type combo from the module names common to all devices, and in IVA
        /// pack mode also the tracking parameter combo from the configuration's tracking mode. It
        /// does nothing without lists or a parent, and it holds the name lock while filling so the
        /// handlers ignore the changes.
        /// </summary>
        void InitDetectorType()
        {
            if ((m_viprocDllNameList == null) || (m_viprocDllNameList.Count == 0))
            {
                return;
            }

            TabPageVideo tabpage = m_parent;

            if (tabpage == null)
            {
                return;
            }

            m_comboBoxViprocDllNameLocked = true;

            m_comboBoxAnalysisType.Reset();
            m_comboBoxTrackingParameter.Reset();

            // The lists are ';'-separated. For example, "viproc;viproc_s" and "viproc;viproc_c"
            // intersect to "viproc".
            String[] s = m_viprocDllNameList[0].Split(';');
            dllnames = new HashSet<String>(s);

            foreach (String s2 in m_viprocDllNameList)
            {
                s = s2.Split(';');
                dllnames.IntersectWith(s);
            }

            StringBuilder sb = new StringBuilder();
            // Appends "key=value" with '|' separators. Empty keys are skipped and an empty value
            // falls back to the key itself.
            Action<string, string> AddKeyValuePair = delegate (string key, string value)
            {
                if (string.IsNullOrEmpty(key))
                {
                    return;
                }

                if (string.IsNullOrEmpty(value))
                {
                    value = key;
                }

                if (sb.Length > 0)
                {
                    sb.Append("|");
                }

                sb.AppendFormat("{0}={1}", key, value);
            };

            foreach (String dllname in dllnames)
            {
                if (dllname == "")
                    continue;

                // The prefix tests run in order, and "viproc_sea" must be tested before "viproc_s"
                // because the shorter prefix also matches it.
                if (dllname == "viproc")
                {
                    AddKeyValuePair(dllname, "MOTION+");
                }                
                else if (dllname.StartsWith("viproc_sea"))
                {
                    AddKeyValuePair(dllname, this.tr("Essential Video Analytics"));
                }     
                else if (dllname.StartsWith("viproc_s"))
                {
                    int pack = 0;
                    // The text after the first 8 characters is read as a pack number. "viproc_s5"
                    // gives 5, while "viproc_s" or a non-numeric suffix gives 0 and so IVMD.
                    int.TryParse(dllname.Substring(8), out pack);

                    if (pack < 3)
                    {
                        AddKeyValuePair(dllname, "IVMD");
                    }
                    else
                    {
                        if (m_hasIVAPacks)
                        {
                            if (sb.Length > 0)
                            {
                                sb.Append("|");
                            }

                            // In IVA pack mode the pack value map from the resource view replaces
                            // the single entry, and the continue skips AddKeyValuePair.
                            sb.Append(DynLayoutTools.GPV_IVAPacks(null, m_parent.m_parent.Info.IDynParentControl.IResourceView, ""));

                            continue;
                        }
                        else
                        {
                            AddKeyValuePair(dllname, this.tr("Intelligent Video Analytics"));
                        }
                    }
                }
                else if (dllname.StartsWith("viproc_c"))
                {
                    AddKeyValuePair(dllname, this.tr("Intelligent Video Analytics Flow"));
                }
                else if (dllname.StartsWith("viproc_f"))
                {
                    AddKeyValuePair(dllname, this.tr("Fire"));
                }
                else if (dllname.StartsWith("viproc_m"))
                {
                    AddKeyValuePair(dllname, tr("Man Overboard Detection"));
                }
                else
                {
                    AddKeyValuePair(dllname, dllname);
                }
            }

            if (m_hasIVAPacks)
            {
                // Tracking mode value maps, one per analysis type, as used by the switch below: 0
                // traffic, 1 base, 2 perimeter, 3 gun, 4 PPE, 5 appearance, 6 lite.
                string[] tooltips = {"6="+this.tr("Traffic tracking (2D)") + "|5=" + this.tr("Traffic tracking (3D)"),
                                     "7="+this.tr("Base tracking (2D)"),
                                     "1="+this.tr("Perimeter tracking (2D)")+"|2="+this.tr("Perimeter tracking (3D)")+"|3="+this.tr("People tracking (3D)")+"|0="+this.tr("Museum mode (2D)")+"|4="+this.tr("Ship tracking (2D)"),
                                     "8="+this.tr("Visual gun tracking (2D)"),
                                     "9="+this.tr("PPE Monitoring (2D)"),
                                     "10="+this.tr("Appearance Search (2D)"),
                                     "11="+this.tr("Lite tracking (2D)")+"|12="+this.tr("Lite tracking (3D)")};
                // The 3D ship and appearance modes are offered only when the resource view reports
                // support for them.
                if (m_hasShipTracking3D) { tooltips[2] += "|13="+this.tr("Ship tracking (3D)"); }
                if (m_hasAppearanceTracking3D) { tooltips[5] += "|14="+this.tr("Appearance Search (3D)"); }

                // Tooltip map keyed by the translated mode labels, so it must be built with the
                // same tr texts used in the value maps above.
                String combinedTooltips = this.tr("Lite tracking (2D)") + "=" + this.tr("No calibration required.") + "|" +
                                  this.tr("Lite tracking (3D)") + "=" + this.tr("More robust due to perspective 3D evaluation.\nEnables object classification.\nNeeds flat ground and camera calibration.") + "|" +
                                  this.tr("Traffic tracking (2D)") + "=" + this.tr("AI-based detection and tracking of upright persons and vehicles.\nNo calibration required.") + "|" +
                                  this.tr("Traffic tracking (3D)") + "=" + this.tr("AI-based detection and tracking of upright persons and vehicles.\nAdds speed and geolocation.\nNeeds flat ground and camera calibration.") + "|" +
                                  this.tr("Base tracking (2D)") + "=" + this.tr("AI-based detection and tracking of upright persons and vehicles.\nNo calibration required.") + "|" +
                                  this.tr("Perimeter tracking (2D)") + "=" + this.tr("No calibration required.") + "|" +
                                  this.tr("Perimeter tracking (3D)") + "=" + this.tr("More robust due to perspective 3D evaluation.\nEnables object classification.\nNeeds flat ground and camera calibration.") + "|" +
                                  this.tr("People tracking (3D)") + "=" + this.tr("Separation of people. Does not know any other objects.\nNeeds flat ground and camera calibration.") + "|" +
                                  this.tr("Museum mode (2D)") + "=" + this.tr("Used to define the \"touching\" of objects.") + "|" +
                                  this.tr("Ship tracking (2D)") + "=" + this.tr("Suppresses false alarms caused by waves.") + "|" +
                                  this.tr("Visual gun tracking (2D)") + "=" + this.tr("Separation of people and guns in the hand of people.\nDoes not know any other objects.\nDoes not need camera calibration.") + "|" +
                                  this.tr("Ship tracking (3D)") + "=" + this.tr("Suppresses false alarms caused by waves.");
                // The tracking mode comes from the parsed configuration, so without one the method
                // logs and stops here.
                if (m_configuration == null) { CmLog.Log(LoggingType.Error, "ViprocModeControlManual VCAConfiguration not defined."); return; }
                // Stays true until a tracking value map has been set. Only the first IVA Pro
                // device therefore chooses the map, and the final value decides whether the
                // tracking combo is shown.
                Boolean bOne = true;

                foreach (KeyValuePair<DeviceValueKey, DeviceValueContainer> pair in tabpage.DeviceValueContainer)
                {
                    // For IVA Pro devices the analysis type comes from the configuration's
                    // tracking mode, not from the module name. All devices read the same
                    // m_configuration.
                    if (pair.Value.ViprocDllName.StartsWith("viproc_s"))
                    {
                        VcaTrackingSettings trackingSettings = m_configuration.GetTag(Ids.TrackingSettings, m_configuration.Id) as VcaTrackingSettings;
                        // A tracking mode left pending by SetIVAPro is written into the
                        // configuration first, then cleared and marked as an unsaved change.
                        if (tabpage.m_trackingMode != null)
                        {
                            trackingSettings.TrackingMode = (Byte)tabpage.m_trackingMode;
                            m_configuration.InsertTag(trackingSettings, m_configuration.Id);

                            tabpage.m_trackingMode = null;
                            m_changed = true;
                            tabpage.VCAControl.SetValueChanged();
                        }

                        VcaDeviceCapabilities capabilities = m_configuration.GetCapabilities();

                        // Maps the tracking mode to an analysis type value and a tracking value
                        // map. Without calibration the 3D modes fall back to their 2D
                        // counterparts: mode 5 becomes 6 with "viproc_s_traffic" and map 0, and
                        // mode 13 becomes 4 and ends in the perimeter case.
                        switch (trackingSettings?.TrackingMode)
                        {
                            case 5:
                            case 6:
                                if (!m_configuration.IsCalibrated)
                                    trackingSettings.TrackingMode = 6;
                                m_comboBoxAnalysisType.AddValue(null, "viproc_s_traffic");
                                if (bOne)
                                {
                                    m_comboBoxTrackingParameter.SetValueMap(tooltips[0]);
                                    bOne = false;
                                }
                                break;
                            case 11:
                            case 12:
                                if (!m_configuration.IsCalibrated)
                                    trackingSettings.TrackingMode = 11;
                                m_comboBoxAnalysisType.AddValue(null, "viproc_s_lite");
                                if (bOne)
                                {
                                    m_comboBoxTrackingParameter.SetValueMap(tooltips[6]);
                                    bOne = false;
                                }
                                break;                            
                            case 8:
                                // The gun entry is added to the analysis value map if it is
                                // missing, because the selected value must exist in the map.
                                if (!sb.ToString().Contains("viproc_s_weapon"))
                                {
                                    if (sb.Length > 0)
                                    {
                                        sb.Append("|");
                                    }
                                    sb.AppendFormat("{0}={1}", "viproc_s_weapon", this.tr("IVA Pro Visual Gun Detection"));
                                }
                                m_comboBoxAnalysisType.AddValue(null, "viproc_s_weapon");
                                if (bOne)
                                {
                                    m_comboBoxTrackingParameter.SetValueMap(tooltips[3]);
                                    bOne = false;
                                }
                                break;
                            case 9:
                                // Without the PPE capability, mode 9 is turned into mode 7 and
                                // shown as base tracking.
                                if (capabilities.GetCapability(VcaDeviceCapabilities.Capability.PPEMonitoring))
                                {
                                    m_comboBoxAnalysisType.AddValue(null, "viproc_s_ppe");
                                    if (bOne)
                                    {
                                        m_comboBoxTrackingParameter.SetValueMap(tooltips[4]);
                                        bOne = false;
                                    }
                                }
                                else
                                {
                                    trackingSettings.TrackingMode = 7;
                                    m_comboBoxAnalysisType.AddValue(null, "viproc_s_build");
                                    if (bOne)
                                    {
                                        m_comboBoxTrackingParameter.SetValueMap(tooltips[1]);
                                        bOne = false;
                                    }
                                }
                                break;
                            case 7:
                                m_comboBoxAnalysisType.AddValue(null, "viproc_s_build");
                                if (bOne)
                                {
                                    m_comboBoxTrackingParameter.SetValueMap(tooltips[1]);
                                    bOne = false;
                                }
                                break;
                            // Modes 10 and 14 need the appearance capability; otherwise they are
                            // turned into mode 7 as well.
                            case 10:
                            case 14:
                                if (capabilities.GetCapability(VcaDeviceCapabilities.Capability.AppearanceTracking))
                                {
                                    m_comboBoxAnalysisType.AddValue(null, "viproc_s_appearance");
                                    if (bOne)
                                    {
                                        m_comboBoxTrackingParameter.SetValueMap(tooltips[5]);
                                        bOne = false;
                                    }
                                }
                                else
                                {
                                    trackingSettings.TrackingMode = 7;
                                    m_comboBoxAnalysisType.AddValue(null, "viproc_s_build");
                                    if (bOne)
                                    {
                                        m_comboBoxTrackingParameter.SetValueMap(tooltips[1]);
                                        bOne = false;
                                    }
                                }
                                break;
                            case 2:
                            case 3:
                                if (!m_configuration.IsCalibrated)
                                    trackingSettings.TrackingMode = 1;
                                goto default;
                            case 13:
                                if (!m_configuration.IsCalibrated)
                                    trackingSettings.TrackingMode = 4;
                                goto default;
                            // Modes 0, 1 and 4, plus any value not matched above, are shown as
                            // perimeter tracking.
                            default:
                                m_comboBoxAnalysisType.AddValue(null, "viproc_s_perimeter");
                                if (bOne)
                                {
                                    m_comboBoxTrackingParameter.SetValueMap(tooltips[2]);
                                    bOne = false;
                                }
                                break;
                        }

                        // Without calibration the 3D modes in this list can be seen but not
                        // selected.
                        if (!m_configuration.IsCalibrated)
                        {
                            m_comboBoxTrackingParameter.SetDisabledMap("2|3|5|12|13|14");
                        }

                        m_comboBoxTrackingParameter.SetTooltipMap(combinedTooltips);                        
                        // Adds the configuration's current tracking mode as this device's value; a
                        // null tracking tag adds null.
                        m_comboBoxTrackingParameter.AddValue(null, trackingSettings?.TrackingMode.ToString());
                    }
                    else
                    {
                        // Devices not using IVA Pro add their module name, with "motion" shown as
                        // "viproc".
                        m_comboBoxAnalysisType.AddValue(null, (pair.Value.ViprocDllName == "motion") ? "viproc" : pair.Value.ViprocDllName);
                    }

                }
                

                // Read before the value map is replaced. It becomes the baseline that the analysis
                // type handler compares new selections with.
                m_lastAnalysisType = m_comboBoxAnalysisType.ValueString;
                m_comboBoxAnalysisType.SetValueMap(sb.ToString());

                // The tracking combo is locked when there is only one module name and one shared
                // value, or when algorithm types are hidden.
                m_comboBoxTrackingParameter.AlwaysDisabled = ((dllnames.Count <= 1) && (!m_comboBoxAnalysisType.MultipleValue)) || !m_showAlgoType;
                m_comboBoxTrackingParameter.Visible = !bOne;                
            }
            else
            {
                // Without IVA packs the value map is set first and each device's module name is
                // added as its value; the tracking combo stays hidden.
                m_comboBoxAnalysisType.SetValueMap(sb.ToString());

                foreach (KeyValuePair<DeviceValueKey, DeviceValueContainer> pair in tabpage.DeviceValueContainer)
                {
                    m_comboBoxAnalysisType.AddValue(null, (pair.Value.ViprocDllName == "motion") ? "viproc" : pair.Value.ViprocDllName);
                }

                m_lastAnalysisType = m_comboBoxAnalysisType.ValueString;

                m_comboBoxTrackingParameter.AlwaysDisabled = true;
                m_comboBoxTrackingParameter.Visible = false;
            }
            // Re-applies the analysis type lock, which also depends on the pre-position selection.
            CheckEnaleConditionAnalysisType();

            m_comboBoxViprocDllNameLocked = false;
        }

        /// <summary>
        /// The analysis type is locked when there is only one choice, when algorithm types are
        /// hidden, or while the pre-position is "0" (Off). dllnames must already have been built by
        /// InitDetectorType.
        /// </summary>
        private void CheckEnaleConditionAnalysisType()
        {
            bool disable = (m_prePosition.ValueString == "0");
            m_comboBoxAnalysisType.AlwaysDisabled = ((dllnames.Count <= 1) && (!m_comboBoxAnalysisType.MultipleValue)) || !m_showAlgoType || disable;
        }

        private DynComboBox m_comboBoxAnalysisType;
        private DynComboBox m_comboBoxTrackingParameter;
        private DynComboBox m_comboBoxScenario;
        private DynPictureBox m_alarmStatus;
        private DynComboBox m_prePosition;
        private DynImageButton m_buttonDefault;
        private DynImageButton m_buttonScenarioApply;
        private DynImageButton m_buttonLoadSettings;
        private DynImageButton m_buttonSaveSettings;
        private DynSlider m_sliderAggregationTime;
        private List<IDynControl> m_controls;

        /// <summary>
        /// Removes the handlers added by the constructor, hides the rows, sets m_kill and drops the
        /// parent. Visible must be set before m_parent is cleared because its setter uses the
        /// parent. The BiCom subscription stays until Dispose.
        /// </summary>
        public void Kill()
        {
            // Remove event handler
            m_comboBoxAnalysisType.valueChanged -= this.m_comboBoxAnalysisType_SelectedIndexChanged;
            m_comboBoxTrackingParameter.valueChanged -= this.m_comboBoxTrackingParameter_SelectedIndexChanged;
            m_comboBoxScenario.valueChanged -= this.m_comboBoxScenario_SelectedIndexChanged;
            m_prePosition.valueChanged -= this.m_comboBoxViprocScene_SelectedIndexChanged;
            m_buttonDefault.valueChanged -= this.m_buttonDefault_Click;
            m_buttonScenarioApply.valueChanged -= this.m_buttonScenarioApply_Click;
            m_buttonLoadSettings.valueChanged -= this.m_buttonLoadSettings_Click;
            m_buttonSaveSettings.valueChanged -= this.m_buttonSaveSettings_Click;

            if (m_sliderAggregationTime != null)
            {
                m_sliderAggregationTime.valueChanged -= this.OnAggregationTimeChanged;
            }

            Visible = false;
            m_kill = true;
            m_parent = null;
        }

        /// <summary>
        /// Sends the initial requests and counts the expected answers: module level values count
        /// one per device, camera values one per camera. For example, two cameras on one device,
        /// with scenarios shown, one firmware level, samples available and aggregation shown, give
        /// 1+1+2+2+2 = 8 answers, with no debounce request because there is more than one camera.
        /// </summary>
        private void LoadValuesInitial()
        {
            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
            {
                return;
            }

            m_reload = false;
            m_loadValuesMode = LoadValuesMode.Initial;

            // Cleared first so that an answer arriving while requests are still being sent cannot
            // satisfy CheckReceive too early.
            m_sendRequestDone = false;
            m_receivedCount = 0;
            m_valuesToReceive = 0;

            int numTargets = Cameras().Count();
            int numDevices = tabpage.VCAControl.SharedSettings.Targets.Devices.Count();

            bool singlefw = true;

            // Loading and saving configuration files is offered only for a single camera.
            m_buttonSaveSettings.Visible = (numTargets == 1);
            m_buttonLoadSettings.Visible = (numTargets == 1);
            // The feature flags are read from the resource view as the string "True".
            m_hasIVAPacks = (DynLayoutTools.GPV_hasIVAPacks(null, tabpage.m_parent.Info.IDynParentControl.IResourceView, "") == "True");
            m_hasShipTracking3D = (DynLayoutTools.GPV_vcaHasShipTracking3D(null, tabpage.m_parent.Info.IDynParentControl.IResourceView, "") == "True");
            m_hasAppearanceTracking3D = (DynLayoutTools.GPV_vcaHasAppearanceTracking3D(null, tabpage.m_parent.Info.IDynParentControl.IResourceView, "") == "True");

            m_fw940103 = true;
            foreach (Camera cam in tabpage.VCAControl.SharedSettings.Targets.Cameras)
            {
                DeviceValueContainer dw = null;
                DeviceValueKey key = new DeviceValueKey(cam.Device, cam.ID);
                // Seeds each container's module name from the camera's VCAAlgorithm before any
                // answer arrives; AddValue may replace it later.
                tabpage.DeviceValueContainer.TryGetValue(key, out dw);
                if (dw != null)
                {
                    dw.ViprocDllName = cam.VCAAlgorithm;
                }

                // A single camera below either compared firmware version clears the matching flag
                // for the whole selection.
                if (VersionTools.IsFirmwareVersion(cam.Device.SWVersion, "<", "00000660"))
                {
                    singlefw = false;
                }

                if (VersionTools.IsFirmwareVersion(cam.Device.SWVersion, "<", "03010940"))
                {
                    m_fw940103 = false;
                }
            }
            
            // The non-short-circuit & gives the same result as && here because both sides are
            // plain booleans.
            if (m_showScenario & singlefw)
            {
                m_valuesToReceive += numDevices;  // maximal 1 from each target device
                tabpage.LoadDeviceValue(ViprocDefaultList, m_id);
            }

            // Both scenario rows stay hidden until InitScenarioList decides, after all answers
            // have arrived.
            m_parent.VCAControl.SetControlRowVisible(m_buttonScenarioApply, false);
            m_parent.VCAControl.SetControlRowVisible(m_comboBoxScenario, false);

            m_valuesToReceive += numDevices; // maximal 1 from each target device
            tabpage.LoadDeviceValue(ViprocDllNameList, m_id);

            m_valuesToReceive += numTargets; // for each target
            tabpage.LoadValue(ViprocAlarmMask, m_id);

            string sod = DynLayoutTools.GPV_sodAvailable(null, tabpage.m_parent.Info.IDynParentControl.IResourceView, "");
            if (sod == "True")
            {
                m_valuesToReceive += numTargets; // for each target
                tabpage.LoadValue(ViprocDetectorParams, m_id);
            }

            if (m_showAggDebounceTime)
            {
                m_valuesToReceive += numTargets; // for each target
                tabpage.LoadValue(ViprocAlarmAggregationTime, m_id);
                if (numTargets == 1)
                {
                    m_valuesToReceive += numTargets; // for each target
                    tabpage.LoadValue(ViprocMotionDebounceTime, m_id);
                }
            }

            // All requests are counted now, so CheckReceive may act once the received count
            // reaches the total.
            m_sendRequestDone = true;
        }

        /// <summary>
        /// Parses the tab page's current configuration into m_configuration when the connection is
        /// synced. It then takes the alarm mask and detector parameters from it, applies a pending
        /// analysis type change and rebuilds the analysis type combos. When not synced it only
        /// refreshes the enable state and the combos.
        /// </summary>
        private void LoadVcaConfig()
        {
            TabPageVideo tabpage = m_parent;

            if (tabpage == null || tabpage.Data == null)
            {
                return;
            }

            if (tabpage.Data.ConnectionState != Ixdalin.VideoSDK.Live.VcaConfigStates.SyncedAndEnabled)
            {
                EnableConfiguration();
                InitDetectorType();
                return;
            }

            EnableConfiguration();

            try
            {
                if (tabpage.Data == null)
                {
                    return;
                }

                if (tabpage.Data.ConnectionState != Ixdalin.VideoSDK.Live.VcaConfigStates.SyncedAndEnabled)
                {
                    EnableConfiguration();
                    return;
                }

                if (tabpage.Data.Config == null || tabpage.Data.Config.Configuration == null)
                {
                    return;
                }

                if (tabpage.Data.Config.Configuration.BufferSize == 0)
                {
                    return;
                }

                // A fresh object replaces the previous configuration. Any exception while reading
                // or parsing is logged, and the earlier m_configuration is kept.
                m_configuration = new VcaConfiguration(tabpage.Data.Config.Configuration.Buffer);
            }
            catch (Exception e)
            {
                CmLog.Log(LoggingType.Error, "ViprocModeControlManual.LoadVcaConfig: " + e.Message);
                return;
            }

            // BuildContainer must run before the alarm mask and containers below can be read.
            m_configuration.BuildContainer();

            VcaConfigAlarmBitMask alarmMask = m_configuration.GetAlarmMask();
            if (alarmMask != null)
            {
                m_viprocAlarmMask = new ViprocAlarm(alarmMask.Mask);
            }

            IVcaConfiguration detectorParams = m_configuration.GetContainer(Ids.DetectorParamsContainer);

            if (detectorParams != null)
            {
                m_viprocDetectorParams = detectorParams;
            }

            // A pending IVA Pro type from the analysis type handler is applied now that the device
            // has come back with a fresh configuration. It is cleared before SaveValues so this
            // path runs only once.
            if (tabpage.CurrentAnalysisType != "" && tabpage.CurrentAnalysisType.StartsWith("viproc_s"))
            {
                SetIVAPro(tabpage,tabpage.CurrentAnalysisType);
                tabpage.CurrentAnalysisType = "";
                SaveValues();
            }

            InitDetectorType();

            // Marks the configuration as parsed so CheckReceive does not parse it again.
            m_vcaConfigFinished = true;

            // Loading is not a user edit, so the panel's changed mark is cleared.
            tabpage.VCAControl.IsValueChanged = false;
            tabpage.CurrentAnalysisType = ""; // block double shots
        }

        public int ID
        {
            get
            {
                return m_id;
            }
        }

        #endregion
        #region configuration tags

        IDynControl m_motionDebounceTimeCtrl;

        /// <summary>
        /// Returns a lazily created dummy control that carries the debounce value as text. The
        /// write handlers use it to raise value-saved events for a value that has no visible
        /// control.
        /// </summary>
        IDynControl MotionDebounceTime(Byte value)
        {
            if (m_motionDebounceTimeCtrl == null)
            {
                m_motionDebounceTimeCtrl = new DummyDynControl();
                m_motionDebounceTimeCtrl.Info.IDynParentControl = m_parent.VCAControl.Info.IDynParentControl;
                m_motionDebounceTimeCtrl.Info.AbsoluteCID = "/Analytics/MotionDebounceTime";
                m_motionDebounceTimeCtrl.Info.Label = "Motion Debounce Time";
            }
            // Each call overwrites the text on the same shared instance, so the last value written
            // is the one the control reports.
            m_motionDebounceTimeCtrl.ValueString = value.ToString();
            return m_motionDebounceTimeCtrl;
        }

        IDynControl m_viprocParamsCtrl;

        IDynControl m_alarmMaskCtrl;

        /// <summary>
        /// Same pattern for the alarm mask, with the bytes stored as hexadecimal text.
        /// </summary>
        IDynControl AlarmMask(Byte[] value)
        {
            if (m_alarmMaskCtrl == null)
            {
                m_alarmMaskCtrl = new DummyDynControl();
                m_alarmMaskCtrl.Info.IDynParentControl = m_parent.VCAControl.Info.IDynParentControl;
                m_alarmMaskCtrl.Info.AbsoluteCID = "/Analytics/AlarmMask";
                m_alarmMaskCtrl.Info.Label = "Alarm Mask";
            }
            m_alarmMaskCtrl.ValueString = HexBinary.ToString(value);
            return m_alarmMaskCtrl;
        }

        IDynControl m_detectorParamsCtrl;

        /// <summary>
        /// Same pattern for the detector parameters.
        /// </summary>
        IDynControl DetectorParams(Byte[] value)
        {
            if (m_detectorParamsCtrl == null)
            {
                m_detectorParamsCtrl = new DummyDynControl();
                m_detectorParamsCtrl.Info.IDynParentControl = m_parent.VCAControl.Info.IDynParentControl;
                m_detectorParamsCtrl.Info.AbsoluteCID = "/Analytics/DetectorParams";
                m_detectorParamsCtrl.Info.Label = "Detector Params";
            }
            m_detectorParamsCtrl.ValueString = HexBinary.ToString(value);
            return m_detectorParamsCtrl;
        }

        /// <summary>
        /// Same pattern for the operator parameters, which are written by the reset and file load
        /// paths.
        /// </summary>
        IDynControl OperatorParams(Byte[] value)
        {
            if (m_operatorParamsCtrl == null)
            {
                m_operatorParamsCtrl = new DummyDynControl();
                m_operatorParamsCtrl.Info.IDynParentControl = m_parent.VCAControl.Info.IDynParentControl;
                m_operatorParamsCtrl.Info.AbsoluteCID = "/Analytics/OperatorParams";
                m_operatorParamsCtrl.Info.Label = "Operator Params";
            }
            m_operatorParamsCtrl.ValueString = HexBinary.ToString(value);
            return m_operatorParamsCtrl;
        }
        IDynControl m_operatorParamsCtrl;

        /// <summary>
        /// Same pattern for the module parameters block.
        /// </summary>
        IDynControl ViprocParamsCtrl(Byte[] value)
        {
            if (m_viprocParamsCtrl == null)
            {
                m_viprocParamsCtrl = new DummyDynControl();
                m_viprocParamsCtrl.Info.IDynParentControl = m_parent.VCAControl.Info.IDynParentControl;
                m_viprocParamsCtrl.Info.AbsoluteCID = "/Analytics/ViprocParams";
                m_viprocParamsCtrl.Info.Label = "Viproc Params";
            }
            m_viprocParamsCtrl.ValueString = HexBinary.ToString(value);
            return m_viprocParamsCtrl;
        }

        /// <summary>
        /// Creates a dummy control with only a label, without parent or path.
        /// </summary>
        IDynControl Control(String label)
        {
            DummyDynControl control = new DummyDynControl();
            control.Info.Label = label;
            return control;
        }

        /// <summary>
        /// Copies in-memory values into m_configuration and returns the controls whose value-saved
        /// events belong to this update. The aggregation time is copied whenever it is shown and
        /// the debounce time only for motion configurations. The alarm mask and detector parameters
        /// are copied only with a single device entry, and with addsamples the first camera's
        /// sample folder is also packed into the detector parameters.
        /// </summary>
        public IEnumerable<IDynControl> UpdateConfiguration(bool addsamples)
        {

            List<IDynControl> changedControls = new List<IDynControl>();

            // Returns an empty list when killed or when nothing has been parsed, so SaveValues
            // still gets a list to hand to its upload handler.
            if (m_kill || m_configuration == null || m_parent == null)
                return changedControls;

            // The load button is always returned, so its row also receives the value-saved event.
            changedControls.Add(m_buttonLoadSettings);

            if (m_showAggDebounceTime)
            {
                m_configuration.SetAggregationTime(m_aggregationTime);

                changedControls.Add(m_sliderAggregationTime);
                if (m_configuration.IsMotion())
                {
                    m_configuration.SetMotionDebounceTime(m_motionDebounceTime);
                    changedControls.Add(MotionDebounceTime(m_motionDebounceTime));
                }
            }

            if (m_parent.DeviceValueContainer.Count == 1)
            {
                // Scenario might be deselected - so apply configuration there
                m_configuration.BuildContainer();

                if (m_viprocAlarmMask != null)
                {
                    m_configuration.SetAlarmMask(m_viprocAlarmMask.Payload);
                    changedControls.Add(AlarmMask(m_viprocAlarmMask.Payload));
                }

                // Samples are added only for a non-empty detector container and only when
                // requested, as the save-to-file button does.
                if (((m_viprocDetectorParams != null) && (m_viprocDetectorParams.Length != 0)) && addsamples)
                {
                    foreach (KeyValuePair<DeviceValueKey, DeviceValueContainer> pair in m_parent.DeviceValueContainer)
                    {
                        try
                        {
                            Camera cam = null;
                            // The break ends the loop after the first camera that resolves, so
                            // only one camera's sample folder is packed.
                            if (pair.Key.Device.TryGetCamera(pair.Key.Line, out cam))
                            {
                                String sodPath = GetSodPath(cam);
                                VcaSODSampleZipFile sodfile = new VcaSODSampleZipFile(sodPath);
                                // An empty sample file adds no tag. Exceptions while reading are
                                // logged and the loop moves on to the next entry.
                                if (sodfile.Length > 0)
                                {
                                    m_viprocDetectorParams.AddTag(sodfile);
                                }
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            CmLog.Log(LoggingType.Error, "ViprocModeControlManual.UpdateConfiguration: " + ex.Message);
                        }
                    }
                    
                    // The container is added back into the configuration even when no samples were
                    // found, so it stays current.
                    m_configuration.AddContainer(m_viprocDetectorParams);
                    changedControls.Add(DetectorParams(m_viprocDetectorParams.Buffer));
                }
            }
            return changedControls;
            

        }

        /// <summary>
        /// Writes changed values per camera and, when m_changed was set, uploads the configuration.
        /// The invoker's completion callback reports the save to VCAControl and reloads the layout
        /// after every handler has finished.
        /// </summary>
        public void SaveValues()
        {
            TabPageVideo tabpage = m_parent;

            if (tabpage == null)
            {
                return;
            }

            // The flag is read and cleared at once, so a second call without new edits does not
            // upload again.
            Boolean configchanged = m_changed;
            m_changed = false;

            Dictionary<String, Handler> handlers = new Dictionary<String, Handler>();

            MultipleResponseInvoker multipleResponseInvoker = new MultipleResponseInvoker(delegate ()
                            {
                                if (tabpage == null)
                                {
                                    return;
                                }
                                tabpage.VCAControl.OnValueSaved(null);
                                tabpage.ReloadLayout(true);
                            }, handlers, tabpage);

            // The detector parameters, the alarm mask and the clearing of the cameras' VCA values
            // happen only when the page holds a single device entry.
            if (tabpage.DeviceValueContainer.Count == 1)
            {
                if (m_viprocDetectorParams != null)
                {
                    VcaSODSampleZipFile sodfile = null;
                    try
                    {
                        // A missing or differently typed sample tag throws here; it is logged and
                        // sodfile stays null.
                        sodfile = (VcaSODSampleZipFile)m_viprocDetectorParams.GetTag(Ids.SodSampleCollection);
                    }
                    catch (Exception ex)
                    {
                        CmLog.Log(LoggingType.Error, "ViprocModeControlManual.SaveValues: Error get on CT configuration: " + ex.Message);
                    }

                    // Samples in the detector container replace the first camera's sample folder,
                    // which is deleted and then exported again. The tag is then removed so the
                    // value written below carries no samples.
                    if (sodfile != null)
                    {
                        foreach (KeyValuePair<DeviceValueKey, DeviceValueContainer> pair in tabpage.DeviceValueContainer)
                        {
                            Camera cam = null;
                            if (pair.Key.Device.TryGetCamera(pair.Key.Line, out cam))
                            {
                                clearSODPath(cam);
                                break;
                            }
                        }

                        foreach (KeyValuePair<DeviceValueKey, DeviceValueContainer> pair in tabpage.DeviceValueContainer)
                        {
                            Camera cam = null;
                            if (pair.Key.Device.TryGetCamera(pair.Key.Line, out cam))
                            {
                                sodfile.Export(GetSodPath(cam));
                                break;
                            }
                        }
                        
                        m_viprocDetectorParams.RemoveTag(Ids.SodSampleCollection);
                    }
                    else if (m_viprocDetectorParams.Length <= 8)
                    {
                        // With no samples and detector parameters of at most 8 bytes, the first
                        // camera's sample folder is deleted.
                        foreach (KeyValuePair<DeviceValueKey, DeviceValueContainer> pair in tabpage.DeviceValueContainer)
                        {
                            Camera cam = null;
                            if (pair.Key.Device.TryGetCamera(pair.Key.Line, out cam))
                            {
                                clearSODPath(cam);
                                break;
                            }
                        }
                    }

                    // The handler expects one answer per target camera, matching the cameras
                    // passed to SaveCamerasValue.
                    handlers.Add(ViprocDetectorParams, new Handler(DetectorParams(m_viprocDetectorParams.Buffer), Cameras().Count()));
                    SaveCamerasValue(ViprocDetectorParams, m_viprocDetectorParams.Buffer, handlers[ViprocDetectorParams], Cameras(), multipleResponseInvoker.OnResponse);
                }
               

                if (m_viprocAlarmMask != null)
                {
                    // The alarm mask goes only to cameras whose lock reports a current profile
                    // above 0. With none, the handler's count is 0 and it counts as done at once.
                    List<Camera> dome = new List<Camera>();
                    foreach (KeyValuePair<DeviceValueKey, DeviceValueContainer> pair in tabpage.DeviceValueContainer)
                    {
                        Camera cam = null;
                        if (pair.Key.Device.TryGetCamera(pair.Key.Line, out cam) && cam.Lock.CurrentProfile > 0)
                            dome.Add(cam);
                    }
                    handlers.Add(ViprocAlarmMask, new Handler(OnViprocAlarmMaskWritten, AlarmMask(m_viprocAlarmMask.Payload), dome.Count()));
                    SaveCamerasValue(ViprocAlarmMask, m_viprocAlarmMask.Payload, handlers[ViprocAlarmMask], dome, multipleResponseInvoker.OnResponse);
                }

                //clear VCA values of inactive devices
                foreach (KeyValuePair<DeviceValueKey, DeviceValueContainer> pair in tabpage.DeviceValueContainer)
                {
                    // Clears the per-camera VCA values for each camera that resolves from the
                    // container keys.
                    Camera cam = null;
                    if (pair.Key.Device.TryGetCamera(pair.Key.Line, out cam))
                    {
                        cam.Vca.Clear();
                    }
                }
            }

            if (m_showAggDebounceTime)
            {
                // The aggregation time is written to every target camera, and the read-back
                // callback updates the slider afterwards.
                handlers.Add(ViprocAlarmAggregationTime, new Handler(OnViprocAlarmAggregationTimeWritten, m_sliderAggregationTime, Cameras().Count()));
                SaveCamerasValue(ViprocAlarmAggregationTime, m_aggregationTime, handlers[ViprocAlarmAggregationTime], Cameras(), multipleResponseInvoker.OnResponse);
                
                // The debounce time is written only for the motion module and only after a file
                // load. It is 0 whenever the configuration has a script tag.
                if ((m_comboBoxAnalysisType.ValueString == "viproc") && m_isLoaded)
                {
                    byte val = (m_configuration != null && m_configuration.GetScriptTag() == null) ? m_motionDebounceTime : (byte)0;
                    handlers.Add(ViprocMotionDebounceTime, new Handler(OnViprocMotionDebounceTimeWritten, MotionDebounceTime(val), Cameras().Count()));
                    SaveCamerasValue(ViprocMotionDebounceTime, val, handlers[ViprocMotionDebounceTime], Cameras(), multipleResponseInvoker.OnResponse);
                }
            }

            // Without a parsed configuration only the value writes above go out; RequestsSent lets
            // the completion callback fire once they are answered.
            if (m_configuration == null)
            {
                multipleResponseInvoker.RequestsSent();
                return;
            }

            // Runs even without changes, and its control list becomes the upload handler's
            // controls.
            IEnumerable<IDynControl> cc = UpdateConfiguration(false);

            if (configchanged)
            {
                if (tabpage.Data == null || tabpage.Data.ConnectionState != Ixdalin.VideoSDK.Live.VcaConfigStates.SyncedAndEnabled)
                {
                    return;
                }

                if (tabpage.Data.Config == null)
                {
                    return;
                }

                try
                {
                    if (tabpage.Data.Config.Configuration == null)
                    {
                        return;
                    }
                }
                catch (Exception x)
                {
                    CmLog.Log(LoggingType.Error, "ViprocModeControlManual.SaveValues: Error get VCA Configuration: " + x.Message);
                    return;
                }

                // Set to 1 before the upload so VcaStateChanged can follow it; a failed upload
                // call sets it back to -1.
                m_waitForUploadConfigurationDone = 1;
                try
                {
                    Ixdalin.VideoSDK.VcaConfigData vcaConfigData = new Ixdalin.VideoSDK.VcaConfigData();
                    vcaConfigData.Buffer = m_configuration.Buffer;
                    String s = m_configuration.ToString();
                    // The tab page's configuration is replaced by the edited buffer before the
                    // upload, so it already holds what is being sent.
                    tabpage.Data.Config.Configuration = vcaConfigData;
                    // The upload answers once, so its handler expects a single response.
                    handlers.Add("VCAConfig", new Handler(cc, 1));
                                        
                    tabpage.Data.UploadConfig(multipleResponseInvoker.OnResponse, handlers["VCAConfig"]);
                }
                catch (Exception x)
                {
                    m_waitForUploadConfigurationDone = -1;
                    CmLog.Log(LoggingType.Error, "ViprocModeControlManual.SaveValues: Error upload VCA Configuration: " + x.Message);
                    return;
                }
            }
            
            // Must come after every save and upload has been started, because the invoker checks
            // completion only after this call.
            multipleResponseInvoker.RequestsSent();
        }

        /// <summary>
        /// Returns true when there were unsaved changes, whether the user then saved or not, and
        /// false when there were none. For example, changes plus Yes with valid data save and
        /// return true; changes plus No return true without saving; invalid data after Yes returns
        /// false.
        /// </summary>
        public Boolean CheckValues()
        {
            Boolean save = false;

            if (m_changed == true)
            {
                save = true;

                DialogResult answer = TopMostMessageBox.Show(Britetec.VidosLite.ConfigManager.DynLayout.FormsDynTabPage.InfoText.UnsavedChanges + "\n" +
                                                             Britetec.VidosLite.ConfigManager.DynLayout.FormsDynTabPage.InfoText.DoYouWantToSave,
                                                             Britetec.VidosLite.ConfigManager.DynLayout.FormsDynTabPage.InfoText.Warning,
                                                             MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                if (answer == DialogResult.Yes)
                {
                    String message = "";

                    if (!IsValidData(ref message))
                    {
                        return false;
                    }

                    SaveValues();
                }
            }

            return save;
        }

        /// <summary>
        /// Only edited data can be invalid, and only when a single device entry has no parsed
        /// configuration to upload. The message argument is never changed.
        /// </summary>
        public Boolean IsValidData(ref string message)
        {
            if (!m_changed)
            {
                return true;
            }

            if (m_configuration == null && m_parent.DeviceValueContainer.Count == 1)
            {
                return false;
            }

            return true;
        }

        public void Activate(bool active)
        {
            
        }

        /// <summary>
        /// Stores the flag and re-applies the enable state. EnableConfiguration only acts when the
        /// effective state differs from the last one it applied.
        /// </summary>
        public void AlwaysDisabled(bool disabled)
        {
            Enabled = !disabled;
            EnableConfiguration();
        }

        /// <summary>
        /// Unsubscribes the BiCom consumer from its device; Kill does not do this.
        /// </summary>
        public void Dispose()
        {
            m_bicomConsumer?.Dispose();
        }

        /// <summary>
        /// Clears per-load state before a new round of requests: dirty flag, lists, mask, detector
        /// parameters, counters and upload tracking. m_configuration is kept.
        /// </summary>
        public void Reset()
        {
            m_changed = false;

            // The apply button stays locked until a scenario is selected again.
            m_buttonScenarioApply.AlwaysDisabled = true;
            m_prePosition.Items.Clear();
            m_viprocDllNameList.Clear();
            m_viprocDefaultList.Clear();

            m_vcaConfigFinished = false;

            m_waitForUploadConfigurationDone = -1;

            m_viprocAlarmMask = null;
            m_viprocDetectorParams = null;

            m_sendRequestDone = true;
            m_receivedCount = 0;
            m_valuesToReceive = 0;

            m_sliderAggregationTime.Reset();
            // Passing 0 recomputes the slider visibility from the cameras' firmware.
            ShowAggregationSlider(0);
        }

        /// <summary>
        /// Stores one device answer. The id is split into a base id and a camera number to find the
        /// container, and is converted to its camera-0 form to match the constants. Unrecognised
        /// ids return before counting, so only known values advance the count that CheckReceive
        /// waits on.
        /// </summary>
        public void AddValue(string id, object val, ValueOptions vo)
        {
            UInt32 uibaseid = 0;
            UInt16 uicamnum = 0;
            bool ok = RcpPlusValue.ParseControlId(id, ref uibaseid, ref uicamnum);

            if (!ok)
            {
                return;
            }

            DeviceValueContainer deviceValue = null;
            DeviceValueKey key = new DeviceValueKey(vo.Device, uicamnum);
            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
            {
                return;
            }

            tabpage.DeviceValueContainer.TryGetValue(key, out deviceValue);

            // The switch compares the converted id, so answers for any camera number match the
            // same constant.
            String stringBaseId = RcppUtil.ConvertValueIDTo0(id);

            switch (stringBaseId)
            {
                case ViprocDllName:
                    // A module name is stored only when the container for that device and camera
                    // exists; the answer is counted either way.
                    if (deviceValue != null)
                    {
                        deviceValue.ViprocDllName = Convert.ToString(val);
                    }
                    break;
                case ViprocDllNameList:
                    string viprocDllNameList = Convert.ToString(val);
                    // A trailing ';' is dropped so the later split yields no empty last entry.
                    if (viprocDllNameList.EndsWith(";"))
                    {
                        viprocDllNameList = viprocDllNameList.Remove(viprocDllNameList.Length - 1);
                    }
                    m_viprocDllNameList.Add(viprocDllNameList);
                    break;
                case ViprocDefaultList:
                    string viprocDefaultList = Convert.ToString(val);
                    if (viprocDefaultList.EndsWith("|"))
                    {
                        viprocDefaultList = viprocDefaultList.Remove(viprocDefaultList.Length - 1);
                    }

                    // An empty list is not stored, so a device without scenarios drops out of the
                    // intersection instead of emptying it; the answer is still counted.
                    if (viprocDefaultList != "")
                    {
                        m_viprocDefaultList.Add(viprocDefaultList);
                    }
                    break;                
                case ViprocDetectorParams:
                    // Each answer replaces the previous object, so with several cameras the last
                    // one received is kept.
                    m_viprocDetectorParams = new VcaConfiguration((byte[])val);
                    break;
                case ViprocAlarmMask:
                    m_viprocAlarmMask = new ViprocAlarm((byte[])val);
                    break;
                case ViprocAlarmAggregationTime:
                    // The slider shows a tenth of the stored byte; for example, 35 appears as 3
                    // after integer division.
                    m_aggregationTime = Convert.ToByte(val);
                    if (m_sliderAggregationTime != null)
                    {
                        m_sliderAggregationTime.AddValue(id, Convert.ToString(m_aggregationTime / 10), vo);
                    }
                    break;
                case ViprocMotionDebounceTime:
                    m_motionDebounceTime = Convert.ToByte(val);
                    break;
                // Returning here skips the counting below, so unrelated values do not complete the
                // initial load.
                default:
                    return;
            }
            m_receivedCount++;
            CheckReceive();
        }

        /// <summary>
        /// Last applied enable state: -1 unknown, 0 disabled, 1 enabled. The starting value -1
        /// forces the first EnableConfiguration call to run.
        /// </summary>
        private int lastEnabled = -1;
        /// <summary>
        /// Applies the effective enable state to every control. The analysis type and scenario
        /// combos are also locked when algorithm types are hidden, and the apply button when any
        /// device has no scenario (255). The aggregation slider is zeroed when some target camera
        /// has a current profile of 0.
        /// </summary>
        private void EnableConfiguration()
        {
            bool enabled = this.Enabled;

            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
            {
                return;
            }

            // Nothing is redone while the state is unchanged, so the frequent calls from
            // VcaStateChanged do not reset the slider each time.
            if (lastEnabled == (enabled ? 1 : 0))
                return;

            lastEnabled = enabled ? 1 : 0;

            foreach (IDynControl ctrl in Controls())
            {
                ctrl.AlwaysDisabled = !enabled;
            }

            var timeddisabled = (!enabled) || !m_showAlgoType;
            m_comboBoxAnalysisType.AlwaysDisabled = timeddisabled;
            m_comboBoxScenario.AlwaysDisabled = timeddisabled;

            bool hasTemplate0Value = false;
            foreach (KeyValuePair<DeviceValueKey, DeviceValueContainer> pair in tabpage.DeviceValueContainer)
            {
                if (pair.Value.TemplateScenario == 255)
                {
                    hasTemplate0Value = true;
                    break;
                }
            }

            m_buttonScenarioApply.AlwaysDisabled = (timeddisabled || hasTemplate0Value);

            if (m_sliderAggregationTime != null)
            {
                // Stays true only when each camera that resolves from the container has a current
                // profile other than 0.
                bool isDestDomeTarget = true;
                
                foreach (KeyValuePair<DeviceValueKey, DeviceValueContainer> pair in tabpage.DeviceValueContainer)
                {
                    Camera cam = null;
                    if (pair.Key.Device.TryGetCamera(pair.Key.Line, out cam) && cam.Lock.CurrentProfile == 0)
                        isDestDomeTarget = false;
                }

                // When editing is allowed and some camera has profile 0, the slider is reset to 0
                // and its visibility is recomputed.
                if (enabled && !isDestDomeTarget)
                {
                    m_sliderAggregationTime.Reset();
                    m_sliderAggregationTime.ValueString = "0";
                    ShowAggregationSlider(0);
                }
                m_sliderAggregationTime.AlwaysDisabled = !enabled;
            }
            
        }

        /// <summary>
        /// Handles write confirmations that arrive through the tab page. A written parameter block
        /// reloads the plugin for a single device entry, and a written debounce time is read back
        /// from the device.
        /// </summary>
        public void ValueWritten(string id, ValueOptions vo)
        {
            UInt32 uibaseid = 0;
            UInt16 uicamnum = 0;
            bool ok = false;

            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
            {
                return;
            }
           
            // Converts the id to its read, camera-0 form so it matches the constants.
            string stringBaseId = RcppUtil.ConvertValueToReadAndIDTo0(id);

            switch (stringBaseId)
            {
                case ViprocParams:
                    // Reload plugin to write sod samples
                    if (tabpage.DeviceValueContainer.Count == 1)
                        tabpage.Data.ReloadPlugin(false);
                    return;

                case ViprocMotionDebounceTime:
                    ok = RcpPlusValue.ParseControlId(id, ref uibaseid, ref uicamnum);
                    if (!ok)
                    {
                        return;
                    }

                    // A confirmed write clears the panel's changed mark before the stored value is
                    // read back.
                    tabpage.VCAControl.IsValueChanged = false;

                    if (vo.Device != null)
                    {
                        RcpPlusValue rpv;
                        rpv = vo.Device.GetDeviceValue(Opcodes.DoubleCounter);
                        m_motionDebounceTime = rpv.GetByte(uicamnum);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Passes device messages to the alarm state handler, but only for the target cameras whose
        /// device and number match the message.
        /// </summary>
        public void MessageReceived(IDevice device, Britetec.RcpPlus.OpCode opcode, UInt16 num, object val)
        {
            if (m_kill)
                return;

            if (m_alarmStateHandler != null)
            {
                TabPageVideo tabpage = m_parent;
                if (tabpage == null)
                {
                    return;
                }

                foreach (Camera cam in tabpage.VCAControl.SharedSettings.Targets.Cameras)
                {
                    if (device == cam.Device && num == cam.ID)
                    {
                        m_alarmStateHandler.Set(opcode, val, cam);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when every expected answer has arrived and all requests have been sent, and
        /// only during the initial load. It builds the scene and scenario lists, parses the
        /// configuration unless that already happened, marks the load Done and refreshes the enable
        /// state.
        /// </summary>
        private void CheckReceive()
        {
            if (m_kill) return;

            if (m_receivedCount == m_valuesToReceive && m_sendRequestDone)
            {
                // Reset so a later round can count from zero again.
                m_receivedCount = 0;

                LoadValuesMode mode = m_loadValuesMode;

                if (mode == LoadValuesMode.Initial)
                {
                    // InitialInit is set while the lists are built; VcaStateChanged does not
                    // re-parse until the mode is Done.
                    m_loadValuesMode = LoadValuesMode.InitialInit;
                    InitViprocScene();
                    InitScenarioList();

                    if (!m_vcaConfigFinished)
                        LoadVcaConfig();

                    m_loadValuesMode = LoadValuesMode.Done;

                    EnableConfiguration();

                    // On a dome, the layout's "TABLE" control is unlocked after loading;
                    // GetControl returns a new one when the layout has none.
                    if (m_parent.IsDome)
                    {
                        GetControl<DynTableLayoutPanel>("TABLE").AlwaysDisabled = false;
                    }
                    
                }
            }
        }

        /// <summary>
        /// One sample folder path per camera, in camera order, as passed to the sample file export.
        /// </summary>
        private IEnumerable<String> GetSodPaths(IEnumerable<Camera> cams)
        {
            List<String> paths = new List<String>();
            foreach (Camera cam in cams)
            {
                paths.Add(GetSodPath(cam));
            }
            return paths;
        }

        /// <summary>
        /// The sample folder for a camera comes from VcaSod.GetOrigPath; clearSODPath and the
        /// sample export both use it.
        /// </summary>
        private String GetSodPath(Camera cam)
        {
            return VcaSod.GetOrigPath(cam).ToString();
        }
        #endregion

        #region OnViprocAlarmAggregationTimeWritten

        /// <summary>
        /// Acts only for 0. The slider is then shown only if some target camera's SWVersionInt is
        /// below the tested value; for any other argument its visibility is left as it is.
        /// </summary>
        private void ShowAggregationSlider(int aggregationTime)
        {
            if (aggregationTime == 0)
            {
                bool isDomeTarget = false;

                TabPageVideo tabpage = m_parent;
                
                foreach (Camera cam in tabpage.VCAControl.SharedSettings.Targets.Cameras)
                {
                    if (cam.Device.SWVersionInt < 1888)
                    {
                        isDomeTarget = true;
                        break;
                    }
                }

                m_sliderAggregationTime.Visible = isDomeTarget;
            }
        }

        /// <summary>
        /// Stores the slider value times ten and marks the panel as changed. For example, slider 4
        /// gives 40; the product must fit a byte, so slider values run from 0 to 25.
        /// </summary>
        private void OnAggregationTimeChanged(IDynControl idc)
        {
            {         
                m_changed = true;
                m_aggregationTime = Convert.ToByte(Convert.ToUInt32(m_sliderAggregationTime.ValueString) * 10);
                // A nonzero time leaves the slider visibility unchanged; 0 recomputes it.
                ShowAggregationSlider(m_aggregationTime);

                TabPageVideo tabpage = m_parent;
                if (tabpage == null)
                {
                    return;
                }
                tabpage.VCAControl.SetValueChanged();
            }
        }
        #endregion

        /// <summary>
        /// Reacts to the VCA connection state. A pending m_reload reloads the whole tab page on
        /// sync; UploadSucceeded marks the upload as done; a sync after the initial load re-parses
        /// the configuration and, after an upload, sends the value-saved event.
        /// </summary>
        public void VcaStateChanged(Ixdalin.VideoSDK.Live.VcaConfigStates state)
        {
            // State changes during construction or after Kill are ignored.
            if (m_init || m_kill)
            {
                return;
            }

            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
            {
                return;
            }

            if (m_reload && state == Ixdalin.VideoSDK.Live.VcaConfigStates.SyncedAndEnabled)
            {
                m_reload = false;
                tabpage.Reload();
                return;
            }

            if (state == Ixdalin.VideoSDK.Live.VcaConfigStates.UploadSucceeded)
            {
                m_waitForUploadConfigurationDone = 0;
            }

            if (state == Ixdalin.VideoSDK.Live.VcaConfigStates.SyncedAndEnabled && m_loadValuesMode == LoadValuesMode.Done)
            {
                LoadVcaConfig();

                // The value-saved event goes out only after the upload started by SaveValues has
                // succeeded and the device has synced again.
                if (m_waitForUploadConfigurationDone == 0)
                {
                    m_waitForUploadConfigurationDone = -1;
                    tabpage.VCAControl.SendEventValueSaved();
                }
                
                EnableConfiguration();
                return;
            }

            // Any other state only refreshes the enable state, which may now differ because of the
            // lock.
            EnableConfiguration();
        }

        /// <summary>
        /// Shared dirty marking: sets m_changed and tells VCAControl that a value changed. Used
        /// after a file load.
        /// </summary>
        private void OnValueChanged()
        {
            {
                if (m_kill)
                    return;

                m_changed = true;

                TabPageVideo tabpage = m_parent;
                if (tabpage == null)
                {
                    return;
                }
                tabpage.VCAControl.SetValueChanged();
               
            }
        }

        /// <summary>
        /// Handles a pre-position choice. After a confirmation it writes the scene number to every
        /// target camera, records it on the tab page and re-enables the panel. Declining restores
        /// m_lastScene, and a non-numeric value stops after the dialog.
        /// </summary>
        private void m_comboBoxViprocScene_SelectedIndexChanged(Britetec.VidosLite.ConfigManager.DynLayout.IDynControl control)
        {
            // The combo's own changed mark is cleared, because the scene is written straight away
            // instead of waiting for a save.
            control.IsValueChanged = false;

            if (m_comboBoxViprocSceneLocked)
            {
                return;
            }

            DialogResult answer = TopMostMessageBox.Show(tr("Changing the pre-position will reset the analysis type and tracking parameters.") + "\n" +
                                                    tr("Do you want to continue?"),
                                                    tr("Warning"),
                                                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

            if (answer == DialogResult.No)
            {
                m_prePosition.ValueString = m_lastScene;
                return;
            }

            int scene;
            if (!int.TryParse(m_prePosition.ValueString, out scene))
            {
                return;
            }

            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
            {
                return;
            }

            Dictionary<String, Handler> handlers = new Dictionary<String, Handler>();

            // Once every camera has answered, the invoker raises the combo's value-saved event.
            MultipleResponseInvoker multipleResponseInvoker = new MultipleResponseInvoker(control.SendEventValueSaved, handlers, tabpage);
            // OnViprocSceneWritten then locks the page until the device reports the scene as
            // reached.
            handlers.Add(ViprocScene, new Handler(OnViprocSceneWritten, m_prePosition, Cameras().Count()));
            SaveCamerasValue(ViprocScene, scene, handlers[ViprocScene], Cameras(), multipleResponseInvoker.OnResponse);
            multipleResponseInvoker.RequestsSent();

            // The scene is recorded for every device entry's ViprocMode before the current scene
            // is switched.
            foreach (KeyValuePair<DeviceValueKey, DeviceValueContainer> pair in tabpage.DeviceValueContainer)
            {
                tabpage.AddViprocScene(pair.Value.ViprocMode, scene);
            }
            tabpage.CurrentScene = scene;
            AlwaysDisabled(false);
            // Choosing Off ("0") locks the analysis type again.
            CheckEnaleConditionAnalysisType();
        }

        /// <summary>
        /// A single, non-empty scenario selection enables the apply button while editing is
        /// allowed. Nothing is written until the button is clicked.
        /// </summary>
        private void m_comboBoxScenario_SelectedIndexChanged(IDynControl control)
        {
            if (m_kill)
                return;

            if (m_comboBoxScenario.MultipleValue)
            {
                return;
            }

            if (m_comboBoxScenario.ValueString.Length == 0)
            {
                return;
            }

            string templateName = m_comboBoxScenario.ValueString;

            if (templateName.Length > 0)
            {
                m_buttonScenarioApply.AlwaysDisabled = !Enabled;
            }

            // Cleared because selecting a scenario alone is not an unsaved change.
            m_comboBoxScenario.IsValueChanged = false;
        }

        /// <summary>
        /// Returns the first 8 characters for comparing module families; for example,
        /// "viproc_s_traffic" and "viproc_s_build" both give "viproc_s". Null and empty strings
        /// come back unchanged.
        /// </summary>
        private String Truncate8(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }

            return s.Length > 8 ? s.Substring(0, 8) : s;
        }

        /// <summary>
        /// Analysis type changes in IVA pack mode. Without IVA packs, the plain module handler is
        /// used instead. The warning depends on whether the 8-character module family changes, and
        /// the reset is chosen per device by comparing each stored module name with the new one.
        /// </summary>
        private void m_comboBoxAnalysisType_SelectedIndexChanged(Britetec.VidosLite.ConfigManager.DynLayout.IDynControl control)
        {
            if (m_kill)
                return;

            if (!m_hasIVAPacks)
            {
                m_comboBoxViprocDllName_SelectedIndexChanged(control);
                return;
            }

            if (m_comboBoxViprocDllNameLocked)
            {
                return;
            }

            if (m_comboBoxAnalysisType.MultipleValue)
            {
                return;
            }

            if (m_comboBoxAnalysisType.ValueString.Length == 0)
            {
                return;
            }

            string analysisType = m_comboBoxAnalysisType.ValueString;
            if (analysisType == null || m_lastAnalysisType == analysisType)
            {
                return;
            }

            bool isVcaConfigValid = false;

            // A change of module family resets motion, tasks and tamper settings, and only a
            // change within the family resets tasks alone. Declining restores the previous
            // selection.
            if (m_lastAnalysisType != "" && (Truncate8(m_lastAnalysisType) != Truncate8(analysisType)))
            {
                DialogResult answer = TopMostMessageBox.Show(tr("Changing analysis type resets motion, tasks and tamper parameters.") + "\n" +
                                                          tr("Do you want to continue?"),
                                                          tr("Warning"),
                                                          MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                if (answer == DialogResult.No)
                {
                    analysisType = m_lastAnalysisType;
                    m_comboBoxAnalysisType.ValueString = analysisType;
                    return;
                }
            }
            else if (m_lastAnalysisType != "" && m_lastAnalysisType != analysisType)
            {
                DialogResult answer = TopMostMessageBox.Show(tr("Changing analysis type resets the tasks settings.") + "\n" +
                                                          tr("Do you want to continue?"),
                                                          tr("Warning"),
                                                          MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                if (answer == DialogResult.No)
                {
                    analysisType = m_lastAnalysisType;
                    m_comboBoxAnalysisType.ValueString = analysisType;
                    return;
                }
            }

            m_lastAnalysisType = analysisType;

            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
            {
                return;
            }

            List<Camera> cameras = new List<Camera>();
            foreach (KeyValuePair<DeviceValueKey, DeviceValueContainer> pair in tabpage.DeviceValueContainer)
            {
                // For example, with the stored name "viproc_s" and a new "viproc_s_build" the
                // families match, so the device is left out; a stored "viproc" would differ, and
                // the device is then switched to "viproc_s" with its scenario cleared to 255.
                if (Truncate8(pair.Value.ViprocDllName) != Truncate8(analysisType))
                {
                    pair.Value.ViprocDllName = Truncate8(analysisType);
                    pair.Value.TemplateScenario = 255;

                    Camera cam = null;
                    if (pair.Key.Device.TryGetCamera(pair.Key.Line, out cam))
                    {
                        cameras.Add(cam);
                        isVcaConfigValid = true;
                    }
                }
            }

            tabpage.CurrentAnalysisType = "";

            // When some device changed family, its default values are written and the chosen type
            // is kept in CurrentAnalysisType, so LoadVcaConfig applies SetIVAPro after the device
            // resyncs.
            if (isVcaConfigValid)
            {
                // Set default VCA configuration
                tabpage.CurrentAnalysisType = analysisType;
                SetDefaultVcaConfiguration(control, cameras, analysisType);
            }
            else
            {
                // acknowledge the change in viproc dll name without completely
                // resetting, because the only change was the IVA algorithm
                // (e.g. between VA Pro and IVA)
                SetIVAPro(tabpage,analysisType);
                // Rebuilds the analysis combos from the changed configuration before saving it.
                InitDetectorType();
                SaveValues();
            }
        }

        /// <summary>
        /// Handles a tracking mode choice: it parses the value as a byte and stores it in the
        /// configuration's tracking tag, marking the panel as changed. Without calibration 5
        /// becomes 6, 2 and 3 become 1, and 14 becomes 10.
        /// </summary>
        private void m_comboBoxTrackingParameter_SelectedIndexChanged (Britetec.VidosLite.ConfigManager.DynLayout.IDynControl control)
        {
            if (m_kill)
                return;

            if (m_comboBoxViprocDllNameLocked)
            {
                return;
            }

            if (m_comboBoxTrackingParameter.MultipleValue)
            {
                return;
            }

            if (m_comboBoxTrackingParameter.ValueString.Length == 0)
            {
                return;
            }

            string trackingMode = m_comboBoxTrackingParameter.ValueString;
            // Unchanged selections are ignored. m_lastTrackingMode is updated before parsing, so a
            // non-numeric value is not tried again.
            if (trackingMode == null || m_lastTrackingMode == trackingMode)
            {
                return;
            }

            m_lastTrackingMode = trackingMode;

            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
            {
                return;
            }
            byte tracking;
            if (!byte.TryParse(trackingMode, out tracking))
            {
                return;
            }

            VcaTrackingSettings trackingSettings = m_configuration.GetTag(Ids.TrackingSettings, m_configuration.Id) as VcaTrackingSettings;

            if (trackingSettings != null)
            {
                if (!m_configuration.IsCalibrated)
                {
                    switch (tracking)
                    {
                        case 5:
                            if (!m_configuration.IsCalibrated)
                                tracking = 6;
                            break;
                        case 2:
                        case 3:
                            if (!m_configuration.IsCalibrated)
                                tracking = 1;
                            break;
                        case 14:
                            if (!m_configuration.IsCalibrated)
                                tracking = 10;
                            break;
                        default:
                            break;
                    }
                }

                // The tag is inserted again so the configuration buffer picks up the new mode; the
                // pending tab page mode is dropped so it cannot override this choice.
                trackingSettings.TrackingMode = tracking;
                m_configuration.InsertTag(trackingSettings, m_configuration.Id);

                tabpage.m_trackingMode = null;
                m_changed = true;
                tabpage.VCAControl.SetValueChanged();
            }
        }

        /// <summary>
        /// Analysis type changes without IVA packs. After one confirmation every device entry takes
        /// the full new module name with no scenario (255), and the default values are written to
        /// every camera that resolves.
        /// </summary>
        private void m_comboBoxViprocDllName_SelectedIndexChanged(Britetec.VidosLite.ConfigManager.DynLayout.IDynControl control)
        {
            if (m_kill)
                return;

            if (m_comboBoxViprocDllNameLocked)
            {
                return;
            }

            if (m_comboBoxAnalysisType.MultipleValue)
            {
                return;
            }

            if (m_comboBoxAnalysisType.ValueString.Length == 0)
            {
                return;
            }

            string analysisType = m_comboBoxAnalysisType.ValueString;
            if (analysisType == null || m_lastAnalysisType == analysisType)
            {
                return;
            }

            if (m_lastAnalysisType != "")
            {
                DialogResult answer = TopMostMessageBox.Show(tr("Changing analysis type resets motion and tamper parameters.") + "\n" +
                                                          tr("Do you want to continue?"),
                                                          tr("Warning"),
                                                          MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (answer == DialogResult.No)
                {
                    analysisType = m_lastAnalysisType;
                    m_comboBoxAnalysisType.ValueString = analysisType;
                    return;
                }
            }

            m_lastAnalysisType = analysisType;
            m_lastAnalysisType = analysisType;

            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
            {
                return;
            }

            List<Camera> cameras = new List<Camera>();
            foreach (KeyValuePair<DeviceValueKey, DeviceValueContainer> pair in tabpage.DeviceValueContainer)
            {
                pair.Value.ViprocDllName = analysisType;
                pair.Value.TemplateScenario = 255;

                Camera cam = null;
                if (pair.Key.Device.TryGetCamera(pair.Key.Line, out cam))
                {
                    cameras.Add(cam);
                }
            }

            // Passing the name makes SetDefaultVcaConfiguration also write the module name and
            // raise the combo's saved event when done.
            SetDefaultVcaConfiguration(control, cameras, analysisType);
        }

        /// <summary>
        /// Applies the selected scenario after a confirmation. The combo value is parsed as a byte
        /// and written to every camera; a non-numeric value becomes 0 because TryParse leaves 0.
        /// </summary>
        private void m_buttonScenarioApply_Click(IDynControl idc)
        {
            DialogResult answer = TopMostMessageBox.Show(tr("Configuration of the Video Content Analysis (VCA) will be reset to scenario defaults.") + "\n" +
                                                          tr("The changes will be lost.") + "\n" +
                                                          tr("Click 'Yes' to continue."),
                                                          tr("Warning"),
                                                          MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

            if (answer == DialogResult.No)
            {
                return;
            }

            String templateName = m_comboBoxScenario.ValueString;
            Byte val = 0;
            Byte.TryParse(m_comboBoxScenario.ValueString, out val);

            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
            {
                return;
            }

            List<Camera> cameras = new List<Camera>();
            foreach (KeyValuePair<DeviceValueKey, DeviceValueContainer> pair in tabpage.DeviceValueContainer)
            {
                Camera cam = null;
                if (pair.Key.Device.TryGetCamera(pair.Key.Line, out cam))
                {
                    cameras.Add(cam);
                    // The scenario is recorded per container only for entries whose camera
                    // resolves.
                    pair.Value.TemplateScenario = val;
                }
            }

            Dictionary<String, Handler> handlers = new Dictionary<String, Handler>();

            // No completion action: the write callbacks reload the page on success or report the
            // failure.
            MultipleResponseInvoker multipleResponseInvoker = new MultipleResponseInvoker(null, handlers, tabpage);
            // The success callback reloads the tab page; the error callback explains the failure
            // and clears the scenario. The combo and the button both get the saved event on
            // success.
            handlers.Add(ViprocDefault, new Handler(OnScenarioWritten, OnScenarioRWError, new IDynControl[] { m_comboBoxScenario, idc }, cameras.Count));
            SaveCamerasValue(ViprocDefault, val, handlers[ViprocDefault], cameras, multipleResponseInvoker.OnResponse);
            multipleResponseInvoker.RequestsSent();
        }

        #region OnScenarioWritten

        /// <summary>
        /// Reports a failed scenario write with a message chosen by the device's status code,
        /// clears that container's scenario to 255 and reloads the page.
        /// </summary>
        private void OnScenarioRWError(string id, object value, ValueOptions vo)
        {
            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
            {
                return;
            }

            UInt32 uibaseid = 0;
            UInt16 uicamnum = 0;
            bool ok = RcpPlusValue.ParseControlId(id, ref uibaseid, ref uicamnum);

            if (!ok)
            {
                return;
            }

            DeviceValueContainer deviceValue = null;
            // A camera number of 0 is treated as 1 so that an error without a camera number still
            // finds a container.
            if (uicamnum == 0) uicamnum = 1; // maybe camnum is not set at error
            DeviceValueKey key = new DeviceValueKey(vo.Device, uicamnum);
            tabpage.DeviceValueContainer.TryGetValue(key, out deviceValue);

            if (deviceValue == null)
            {
                return;
            }

            string message = tr("The choosen scenario was not applied to your profile.") + " ";
            // These three status codes have messages of their own; any other status uses
            // RcppDevice's error text.
            if (vo.Status == 0xF001)
            {   
                message += tr("Scenario is not available.");
            }
            else if (vo.Status == 0xF002)
            {
                message += tr("Go to General > Camera Calibration to set mounting position. Then try again.");
            }
            else if (vo.Status == 0xF0F0)
            {
                message += tr("Internal error.");
            }
            else
            {
                message += RcppDevice.GetErrorString(vo.Status);
            }

            DialogResult answer = TopMostMessageBox.Show(message  + "\n" + tr("Click 'OK' to continue."),
                                                          tr("Warning"),
                                                          MessageBoxButtons.OK, MessageBoxIcon.Warning);

            deviceValue.TemplateScenario = 255;
            tabpage.Reload();
        }

        /// <summary>
        /// A successful scenario write reloads the tab page so every value shows the scenario
        /// defaults.
        /// </summary>
        private void OnScenarioWritten(String id, object value, ValueOptions vo)
        {
            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
            {
                return;
            }
            tabpage.Reload();
        }
        #endregion

        #region OnViprocSceneWritten

        /// <summary>
        /// After a pre-position write the layout is rebuilt and the page stays locked until the
        /// device reports the scene as reached.
        /// </summary>
        private void OnViprocSceneWritten(String id, object val, ValueOptions vo)
        {
            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
            {
                return;
            }

            tabpage.ReloadLayout(true);
            tabpage.LockControl(true);

            if (m_bicomConsumer != null)
            {
                // Removing before adding keeps at most one subscription when several cameras
                // confirm the write.
                m_bicomConsumer.prePositionChanged -= OnPrePositionChange;
                m_bicomConsumer.prePositionChanged += OnPrePositionChange;
            }
        }

        /// <summary>
        /// Runs once: it unsubscribes itself, unlocks the page, reloads the analysis plugin and
        /// reloads the tab page.
        /// </summary>
        private void OnPrePositionChange(int obj)
        {
            if (m_bicomConsumer != null)
            {
                m_bicomConsumer.prePositionChanged -= OnPrePositionChange;
            }

            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
            {
                return;
            }

            tabpage.LockControl(false);
            tabpage.Data.ReloadPlugin(false);
            tabpage.Reload();
        }
        #endregion

        /// <summary>
        /// Sends one SaveValue per camera with the same value and tag. The tag is a Handler, which
        /// comes back in ValueOptions.Tag, so the handler's request count must equal the number of
        /// cameras passed here.
        /// </summary>
        public void SaveCamerasValue(String id, object val, Object tag, IEnumerable<Camera> cameras, Device.ValueResponseEvent response)
        {
            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
            {
                return;
            }

            foreach (Camera cam in cameras)
            {
                tabpage.VCAControl.SaveValue(id, val, tag, response, cam);
            }
        }

        /// <summary>
        /// Resets the VCA values to factory defaults after a confirmation, for every camera that
        /// resolves from the containers. No module name is passed, so the module stays as it is and
        /// the reset's completion raises no saved event.
        /// </summary>
        private void m_buttonDefault_Click(IDynControl control)
        {
            
            DialogResult answer = TopMostMessageBox.Show(tr("Configuration of the Video Content Analysis (VCA) will be reset to factory defaults.") + "\n" +
                                                          tr("The changes will be lost.") + "\n" +
                                                          tr("Click 'Yes' to continue."),
                                                          tr("Warning"),
                                                          MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

            if (answer == DialogResult.No)
            {
                return;
            }

            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
            {
                return;
            }

            List<Camera> cameras = new List<Camera>();
            foreach (KeyValuePair<DeviceValueKey, DeviceValueContainer> pair in tabpage.DeviceValueContainer)
            {
                IDevice device = pair.Key.Device;
                Camera cam = null;
                if (device != null && device.TryGetCamera(pair.Key.Line, out cam))
                {
                    // The scenario is cleared to 255 so the list shows "Please select..."
                    // afterwards.
                    pair.Value.TemplateScenario = 255;
                    cameras.Add(cam);
                }
            }

            SetDefaultVcaConfiguration(control, cameras);

            UpdateScenarioList();
            // The tab page name is cleared and the panel marked unchanged, because the reset
            // writes the values straight away.
            tabpage.ChangeName("");

            if (tabpage.VCAControl != null)
                tabpage.VCAControl.SetValueNotChanged();

        }

        /// <summary>
        /// Reads back the stored aggregation time after a write and shows a tenth of it on the
        /// slider; for example, 20 shows 2.
        /// </summary>
        private void OnViprocAlarmAggregationTimeWritten(String id, object value, ValueOptions vo)
        {
            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
            {
                return;
            }

            UInt32 uibaseid = 0;
            UInt16 uicamnum = 0;
            bool ok = RcpPlusValue.ParseControlId(id, ref uibaseid, ref uicamnum);

            if (!ok)
            {
                return;
            }

            tabpage.VCAControl.IsValueChanged = false;

            if (vo.Device != null)
            {
                RcpPlusValue rpv;
                rpv = vo.Device.GetDeviceValue(Opcodes.AlarmAggregationTime);
                m_aggregationTime = rpv.GetByte(uicamnum);
                m_sliderAggregationTime.ValueString = Convert.ToString(m_aggregationTime / 10);
            }
        }

        /// <summary>
        /// Reads back the stored debounce time after a write, keeping the cached byte in line with
        /// the device.
        /// </summary>
        private void OnViprocMotionDebounceTimeWritten(String id, object value, ValueOptions vo)
        {
            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
            {
                return;
            }

            UInt32 uibaseid = 0;
            UInt16 uicamnum = 0;
            bool ok = RcpPlusValue.ParseControlId(id, ref uibaseid, ref uicamnum);

            if (!ok)
            {
                return;
            }

            tabpage.VCAControl.IsValueChanged = false;

            if (vo.Device != null)
            {
                RcpPlusValue rpv;
                rpv = vo.Device.GetDeviceValue(Opcodes.DoubleCounter);
                m_motionDebounceTime = rpv.GetByte(uicamnum);
            }

        }

        /// <summary>
        /// Reloads the tab page once the module name has been written.
        /// </summary>
        private void OnViprocDllNameWritten(String id, object value, ValueOptions vo)
        {
            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
            {
                return;
            }
            tabpage.Reload();
        }

        /// <summary>
        /// Reads back the stored alarm mask. A missing device value or an empty mask keeps the
        /// previous m_viprocAlarmMask.
        /// </summary>
        private void OnViprocAlarmMaskWritten(String id, object value, ValueOptions vo)
        {
            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
            {
                return;
            }

            UInt32 uibaseid = 0;
            UInt16 uicamnum = 0;
            bool ok = RcpPlusValue.ParseControlId(id, ref uibaseid, ref uicamnum);

            if (!ok)
            {
                return;
            }

            if (vo.Device != null)
            {
                RcpPlusValue rpv;
                rpv = vo.Device.GetDeviceValue(Opcodes.AlarmMask);
                if (rpv == null)
                    return;
                Byte[] mask = rpv.GetByteArray(uicamnum);
                if (mask == null || mask.Length == 0)
                    return;
                m_viprocAlarmMask = new ViprocAlarm(mask);
            }
        }

        /// <summary>
        /// Reloads the plugin so a single device entry picks up the written parameters and samples.
        /// </summary>
        private void OnViprocParamsWritten(String id, object value, ValueOptions vo)
        {
            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
            {
                return;
            }

            // Reload plugin to write sod samples
            if (tabpage.DeviceValueContainer.Count == 1)
                tabpage.Data.ReloadPlugin(false);
        }

        /// <summary>
        /// Applies the defaults for an IVA Pro type named like "viproc_s_ppe", which splits on '_'
        /// into "viproc", "s" and "ppe". The third part chooses a tracking mode and a default task
        /// script, and both are written into m_configuration. Other names, or no parsed
        /// configuration, change nothing.
        /// </summary>
        private void SetIVAPro(TabPageVideo tabpage, String dllname)
        {
            if (tabpage == null)
            {
                return;
            }

            if (!String.IsNullOrEmpty(dllname))
            {
                string[] dllnameSplitted = dllname.Split('_');
                string script = "";

                if (m_configuration != null && dllnameSplitted.Length == 3 && dllnameSplitted[1] == "s")
                {
                    switch (dllnameSplitted[2])
                    {
                        case "build":
                            // Each known type sets the tab page's pending tracking mode, which the
                            // tag write below uses.
                            tabpage.m_trackingMode = VcaTrackingSettings.TrackingModeTypes.Tracking2D;
                            script = "\n//@Task T:1 V:0 I:1 \"" + tr("Detect moving objects") + "\" {\n" +
                                        "//[4.a=c:1;2.a=(m:1);]\n" +
                                        "ObjectState #32 := !IsStationary;\n"+
                                        "external ObjectState #1 :=  ObjectState #32;\n" +
                                        "external Event #1 := OnSet ObjectState #1;\n" +
                                     "//@}\n";
                            break;
                        case "perimeter":
                            tabpage.m_trackingMode = VcaTrackingSettings.TrackingModeTypes.Perimeter2D;
                            script = "\n//@Task T:1 V:0 I:1 \"" + tr("Detect moving objects") + "\" {\n" +
                                        "//[4.a=c:1;2.a=(m:1);]\n" +
                                        "ObjectState #32 := !IsStationary;\n" +
                                        "external ObjectState #1 :=  ObjectState #32;\n" +
                                        "external Event #1 := OnSet ObjectState #1;\n" +
                                     "//@}\n";
                            break;
                        case "traffic":
                            tabpage.m_trackingMode = VcaTrackingSettings.TrackingModeTypes.Traffic2D;
                            script = "\n//@Task T:1 V:0 I:1 \"" + tr("Detect moving objects") + "\" {\n" +
                                        "//[4.a=c:1;2.a=(m:1);]\n" +
                                        "ObjectState #32 := !IsStationary;\n" +
                                        "external ObjectState #1 :=  ObjectState #32;\n" +
                                        "external Event #1 := OnSet ObjectState #1;\n" +
                                     "//@}\n";
                            break;
                        case "lite":
                            tabpage.m_trackingMode = VcaTrackingSettings.TrackingModeTypes.LiteTracking2D;
                            script = "\n//@Task T:1 V:0 I:1 \"" + tr("Detect moving objects") + "\" {\n" +
                                        "//[4.a=c:1;2.a=(m:1);]\n" +
                                        "ObjectState #32 := !IsStationary;\n" +
                                        "external ObjectState #1 :=  ObjectState #32;\n" +
                                        "external Event #1 := OnSet ObjectState #1;\n" +
                                     "//@}\n";
                            break;
                        case "weapon":
                            tabpage.m_trackingMode = VcaTrackingSettings.TrackingModeTypes.Weapon2D;
                            // The gun script depends on whether the resource view reports remote
                            // gun verification.
                            if (DynLayoutTools.GPV_vcaHasRemoteGunVerification(null, tabpage.m_parent.Info.IDynParentControl.IResourceView, "") == "True")
                            {
                                script = "Attributes := { " +
                                            "verifiedGun(9) { invisible(0) yes(1) no(2) }" +
                                         " };\n" +
                                         "//@Task T:1 V:0 I:1 \"" + tr("Detect gun in hand") + "\" {\n" +
                                            "//[1.b=1;1.f=32;7.a=C:1548|;]\n" +
                                            "ObjectState #32 := HasClass( Weapon );\n" +
                                            "external ObjectState #1 :=  ObjectState #32;\n" +
                                            "external Event #1 := OnSet ObjectState #1;\n" +
                                         "//@}\n" +
                                         "//@Task T:22 V:0 I:2 \"" + tr("Verified gun in hand") + "\" {\n" +
                                            "//[1.b=2;1.f=31;2.a=c:9:1;]\n" +
                                            "AttributeDetector #31 := { verifiedGun( yes ) MinConfidence(10) Samples(1) };\n" +
                                            "external Event #2 := DetectedAttribute #31;\n" +
                                        "//@}";
                            }
                            else
                            {
                            script = 
                                        "\n//@Task T:1 V:0 I:1 \"" + tr("Detect gun in hand") + "\" {\n" +
                                        "//[7.a=(C:1548|);]\n" +
                                        "ObjectState #32 := HasClass( Weapon );\n" +
                                        "external ObjectState #1 :=  ObjectState #32;\n" +
                                        "external Event #1 := OnSet ObjectState #1;\n" +
                                     "//@}\n";
                            }
                            break;
                        case "ppe":
                            tabpage.m_trackingMode = VcaTrackingSettings.TrackingModeTypes.PPE;
                            // m_fw940103 chooses between two PPE scripts; the one for newer
                            // firmware also sets an external object state.
                            if (!m_fw940103)
                                script = "\n" +
                                         "CategoryGroup #1 := { yes(2) no(7) };\n" +
                                         "CategoryGroup #2 := { invisible(0) yes(1) no(2) };\n" +
                                         "Attributes := { hardHat(36) CategoryGroup #1 safetyVest(49) CategoryGroup #2 };\n\n" +
                                         "//@Task T:20 V:0 I:1 \"" + tr("PPE monitoring") + "\" {\n" +
                                            "//[1.b=1;1.f=32;13.a=c:36:2|49:1|;]\n" +
                                            "AttributeDetector #32 := { not hardHat(yes) safetyVest(yes) MinConfidence(50) Samples(1) };\n" +
                                            "external Event #1 := DetectedAttribute #32;\n" +
                                         "//@}\n";
                            else
                                script = "\n" +
                                         "CategoryGroup #1 := { yes(2) no(7) };\n" +
                                         "CategoryGroup #2 := { invisible(0) yes(1) no(2) };\n" +
                                         "Attributes := { hardHat(36) CategoryGroup #1 safetyVest(49) CategoryGroup #2 };\n\n" +
                                         "//@Task T:20 V:0 I:1 \"" + tr("PPE monitoring") + "\" {\n" +
                                            "//[1.b=1;1.f=32;13.a=c:36:2|49:1|;]\n" +
                                            "AttributeDetector #32 := { not hardHat(yes) safetyVest(yes)  MinConfidence(50) Samples(1) };\n" +
                                            "external ObjectState #1 := AttributeState #32;\n" +
                                            "external Event #1 := DetectedAttribute #32;\n" +
                                         "//@}\n";
                            break;
                        case "appearance":
                            tabpage.m_trackingMode = VcaTrackingSettings.TrackingModeTypes.Appearance2D;
                            script = "\n//@Task T:1 V:0 I:1 \"" + tr("Detect moving objects") + "\" {\n" +
                                        "//[4.a=c:1;2.a=(m:1);]\n" +
                                        "ObjectState #32 := !IsStationary;\n" +
                                        "external ObjectState #1 :=  ObjectState #32;\n" +
                                        "external Event #1 := OnSet ObjectState #1;\n" +
                                     "//@}\n";
                            break;
                    }

                    // An unknown type leaves the script untouched.
                    if (script != "")
                    {
                        m_configuration.SetScript(script);
                    }

                    VcaTrackingSettings trackingSettings = new VcaTrackingSettings();
                    // The tracking tag is written only when a mode is pending, then the pending
                    // mode is cleared and the change marked as unsaved.
                    if (tabpage.m_trackingMode != null)
                    {
                        trackingSettings.TrackingMode = (Byte)tabpage.m_trackingMode;
                        m_configuration.InsertTag(trackingSettings, m_configuration.Id);
                    }

                    tabpage.m_trackingMode = null;
                    m_changed = true;
                }
            }
        }

        /// <summary>
        /// Writes default values to the given cameras: optional module name, aggregation and
        /// debounce time 0, default alarm mask, detector parameters and zeroed parameter blocks. It
        /// then resets the tab page's VCA data. The handler counts match the camera lists they
        /// write to.
        /// </summary>
        private void SetDefaultVcaConfiguration(IDynControl control, List<Camera> cameras, string dllname = "")
        {
            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
            {
                return;
            }

            Dictionary<String, Handler> handlers = new Dictionary<String, Handler>();

            // With a module name, the completion raises the control's saved event; without one it
            // does nothing.
            MultipleResponseInvoker multipleResponseInvoker = new MultipleResponseInvoker(delegate()
                {
                    if (!String.IsNullOrEmpty(dllname))
                    {
                        control.SendEventValueSaved();
                    }
                }
                , handlers, tabpage);


            VcaConfigAlarmBitMask defaultAlarmMask = new VcaConfigAlarmBitMask();

            if (!String.IsNullOrEmpty(dllname))
            {
                // The camera objects also take the new name, which LoadValuesInitial copies into
                // the containers on the next load.
                cameras.ForEach((Camera c) => c.VCAAlgorithm = dllname);
                handlers.Add(ViprocDllName, new Handler(OnViprocDllNameWritten, m_comboBoxAnalysisType, cameras.Count()));
                SaveCamerasValue(ViprocDllName, dllname, handlers[ViprocDllName], cameras, multipleResponseInvoker.OnResponse);
            }

            if (m_showAggDebounceTime)
            {
                m_sliderAggregationTime.Reset();
                handlers.Add(ViprocAlarmAggregationTime, new Handler(OnViprocAlarmAggregationTimeWritten, m_sliderAggregationTime, cameras.Count()));
                // The aggregation time goes back to 0, and its read-back updates the slider.
                SaveCamerasValue(ViprocAlarmAggregationTime, Convert.ToByte(0), handlers[ViprocAlarmAggregationTime], cameras, multipleResponseInvoker.OnResponse);

                string analysisType = m_comboBoxAnalysisType.ValueString;
                if (analysisType == null)
                {
                    return;
                }

                // The debounce time is reset only for the motion module, named either by the
                // argument or by the current combo value.
                if (dllname == "viproc" || (m_comboBoxAnalysisType != null && !String.IsNullOrEmpty(m_comboBoxAnalysisType.ValueString) && m_comboBoxAnalysisType.ValueString == "viproc"))
                {
                    handlers.Add(ViprocMotionDebounceTime, new Handler(OnViprocMotionDebounceTimeWritten, MotionDebounceTime(0), cameras.Count()));
                    SaveCamerasValue(ViprocMotionDebounceTime, Convert.ToByte(0), handlers[ViprocMotionDebounceTime], cameras, multipleResponseInvoker.OnResponse);
                }   
            }

            // The alarm mask and detector parameters are written only to cameras whose lock
            // reports a current profile above 0.
            IEnumerable<Camera> dometargets = cameras.Where((Camera c) => { return c.Lock.CurrentProfile > 0; });
            if (dometargets.Count() > 0)
            {
                handlers.Add(ViprocAlarmMask, new Handler(OnViprocAlarmMaskWritten, AlarmMask(defaultAlarmMask.Mask), dometargets.Count()));
                SaveCamerasValue(ViprocAlarmMask, defaultAlarmMask.Mask, handlers[ViprocAlarmMask], dometargets, multipleResponseInvoker.OnResponse);

                IEnumerable<Camera> valdeviceCams = dometargets.Where((Camera c) => 
                {
                    ConfDeviceCapabilities cap;
                    return
                    c.Device.Capabilities.TryGetRcpp(out cap)
                    && cap.SodDetectionAvailable
                    && !(c.Device.Type == DeviceType.Flexidome7000MP2Dewa5 && c.ID == 2);
                });
                if (valdeviceCams.Count() > 0)
                {
                    Byte[] val = { 2, 0, 0, 1, 0, 0, 0, 0 };
                    handlers.Add(ViprocDetectorParams, new Handler(DetectorParams(val), valdeviceCams.Count()));
                    SaveCamerasValue(ViprocDetectorParams, val, handlers[ViprocDetectorParams], valdeviceCams, multipleResponseInvoker.OnResponse);
                    // All given cameras lose their sample folders here, not just the ones that got
                    // detector parameters.
                    clearSODPath(cameras);
                }
            }

            {
                // Both parameter blocks are written as 10 zero bytes to every given camera.
                handlers.Add(VcdOperatorParams, new Handler(OperatorParams(new Byte[10]), cameras.Count()));
                SaveCamerasValue(VcdOperatorParams, new Byte[10], handlers[VcdOperatorParams], cameras, multipleResponseInvoker.OnResponse);
            }

            {
                handlers.Add(ViprocParams, new Handler(OnViprocParamsWritten, ViprocParamsCtrl(new Byte[10]), cameras.Count()));
                SaveCamerasValue(ViprocParams, new Byte[10], handlers[ViprocParams], cameras, multipleResponseInvoker.OnResponse);
            }

            // The tab page's VCA data is reset before RequestsSent starts the completion check.
            tabpage.Data.Reset();
            multipleResponseInvoker.RequestsSent();
        }

        /// <summary>
        /// Deletes the sample folder of each given camera.
        /// </summary>
        void clearSODPath(IEnumerable<Camera> cameras)
        {
            foreach (Camera cam in cameras)
            {
                clearSODPath(cam);
            }
        }

        void clearSODPath(Camera cam)
        {
            String sodPath = GetSodPath(cam);

            // The folder is deleted recursively when it exists. Failures are only logged as debug
            // warnings, so the reset or save goes on.
            try
            {
                if (Directory.Exists(sodPath))
                {
                    Directory.Delete(sodPath, true);
                }
            }
            catch (Exception ex)
            {
                Britetec.Util.Logger.LogDebug("Warning DeleteSamplePath: " + sodPath + ":" + ex.Message);
            }
        }

        #region onLoadSaveButtonPress
        /// <summary>
        /// load settings from file
        /// </summary>
        private void m_buttonLoadSettings_Click(IDynControl target)
        {
            // Loads a configuration file. For one camera it checks version compatibility, merges
            // it into the tab page's configuration and marks the panel as changed; for several
            // cameras it writes the file's values straight to matching cameras. Read failures and
            // empty files end with an error dialog.
            string filename = "";

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "configuration files (*.iva)|*.iva|All files (*.*)|*.*";
            if (openFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            filename = openFileDialog.FileName;
            byte[] buffer = null;

            TabPageVideo tabpage = m_parent;

            try
            {
                // The whole file is read into one buffer; a failure shows the message, and buffer
                // stays null and fails the check below.
                FileStream reader = new FileStream(filename, FileMode.Open);
                buffer = new byte[reader.Length];
                reader.Read(buffer, 0, (int)reader.Length);
                reader.Close();
            }
            catch (Exception e)
            {
                DialogResult result = TopMostMessageBox.Show(tr("Loading of VCA configuration failed.") + "\n" +
                                                              e.Message + "\n" +
                                                              tr("Click 'OK' to continue."),
                                                              tr("VCA Configuration Cannot Be Loaded"),
                                                              MessageBoxButtons.OK, MessageBoxIcon.Error);
                Britetec.Util.Logger.LogError("ViprocModeControlManual.m_buttonLoadSettings_Click: " + e.Message);
            }

            if (buffer == null || buffer.Length == 0)
            {
                DialogResult result = TopMostMessageBox.Show(tr("Loading of VCA configuration failed.") + "\n" +
                                                              tr("Click 'OK' to continue."),
                                                              tr("VCA Configuration Cannot Be Loaded"),
                                                              MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (tabpage == null)
            {
                return;
            }

            if (Cameras().Count() <= 1)
            {
                // Merging needs a synced connection with a configuration, otherwise the user is
                // told the program is busy.
                if (tabpage.Data == null || tabpage.Data.ConnectionState != Ixdalin.VideoSDK.Live.VcaConfigStates.SyncedAndEnabled || tabpage.Data.Config == null)
                {
                    DialogResult result = TopMostMessageBox.Show(tr("Loading of VCA configuration failed.") + "\n" +
                                                                    tr("Configmanager is busy.") + "\n" +
                                                                    tr("Click 'OK' to continue."),
                                                                    tr("VCA Configuration Cannot Be Loaded"),
                                                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // The first four bytes, read big-endian, form the file's module id; for example,
                // bytes 12 34 0F 01 (hex) give 0x12340F01.
                UInt32 id = ((UInt32)(buffer[0])) << 24 | ((UInt32)(buffer[1])) << 16 | ((UInt32)(buffer[2])) << 8 | buffer[3];

                // The file is accepted as is when its third byte is 0x0F and the upper three bytes
                // match the current id, or when the whole id matches. Otherwise it must be listed
                // in the "canConvertFrom" option.
                if (buffer[2] != 0x0F || (tabpage.Data.Config.ViprocId >> 8) != (id >> 8))
                {
                    if (tabpage.Data.Config.ViprocId != id)
                    {
                        bool ok = false;

                        try
                        {
                            // The option is a '|'-separated list of hexadecimal ids; an entry that
                            // does not parse throws and rejects the file.
                            String c = tabpage.Data.Config.GetOption("canConvertFrom");
                            if (c != null)
                            {
                                String[] clist = c.Split('|');
                                foreach (String cid in clist)
                                {
                                    UInt32 x = Convert.ToUInt32(cid, 16);
                                    if (x == id)
                                    {
                                        ok = true;
                                        break;
                                    }
                                }
                            }
                        }
                        catch (System.Exception)
                        {
                            ok = false;
                        }

                        if (!ok)
                        {
                            DialogResult result = TopMostMessageBox.Show(tr("The VCA configuration version does not match.") + "\n" +
                                                                        tr("Loading of VCA configuration failed.") + "\n" +
                                                                        tr("Click 'OK' to continue."),
                                                                        tr("VCA Configuration Cannot Be Loaded"),
                                                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }
                }
                try
                {
                    VcaConfiguration fileConfiguration = new VcaConfiguration(buffer);
                    fileConfiguration.BuildContainer();

                    String mergenames = null;
                    try
                    {
                        // The merge names option is optional, and reading it may throw; either way
                        // the merge dialog is simply skipped.
                        mergenames = tabpage.Data.Config.GetOption("mergenames");
                    }
                    catch(Exception)                    
                    {
                    }

                    String sod = DynLayoutTools.GPV_sodAvailable(null, tabpage.m_parent.Info.IDynParentControl.IResourceView, "");
                    if (mergenames != null && mergenames != "")
                    {
                        MergeNamesDialog mnd = new MergeNamesDialog();
                        // With samples available, a "Camera Trainer" entry is added so the user
                        // can choose to take the samples from the file.
                        if (sod == "True")
                        {
                            mergenames += "|" + tr("Camera Trainer");
                        }
                        mnd.Names = mergenames;
                        
                        // Cancelling the dialog abandons the load before anything is changed.
                        if (mnd.ShowDialog() == DialogResult.OK)
                        {
                            mergenames = mnd.Names;
                        }
                        else
                        {
                            return;
                        }

                        tabpage.Data.Config.SetOption("mergenames", mergenames);
                        mnd.Dispose();
                    }
                    // The file's mask, aggregation and debounce values are taken over without
                    // writing them; the samples are taken only when "Camera Trainer" stays
                    // selected.
                    LoadVcaConfig(target, fileConfiguration, (sod == "True" && ( mergenames?.Contains(tr("Camera Trainer")) ?? false ) ), false);
                }
                catch (Exception e)
                {
                    Britetec.Util.Logger.LogError("ViprocModeControlManual.m_buttonLoadSettings_Click: " + e.Message);
                }

                Ixdalin.VideoSDK.VcaConfigData vcaConfigData = new Ixdalin.VideoSDK.VcaConfigData();
                vcaConfigData.Buffer = buffer;

                // The old buffer is kept so it can be restored when the device side rejects the
                // file.
                Byte[] oldBuffer = null;
                try
                {
                    oldBuffer = tabpage.Data.Config.Configuration.Buffer;
                }
                catch (Exception e)
                {
                    Britetec.Util.Logger.LogError("ViprocModeControlManual.m_buttonLoadSettings_Click: " + e.Message);
                    return;
                }

                try
                {
                    Byte viprocIdHighByte = tabpage.Data.Config.Configuration.Buffer[0];
                    Byte viprocIdLowByte = tabpage.Data.Config.Configuration.Buffer[1];

                    // The tab page takes the file's buffer, and the parameterless LoadVcaConfig
                    // parses it into m_configuration; a failure restores the old buffer and
                    // reports a version mismatch.
                    tabpage.Data.Config.Configuration = vcaConfigData;
                    LoadVcaConfig();

                    UpdateScenarioList();
                    // The panel is marked as changed so the next SaveValues uploads the loaded
                    // configuration.
                    OnValueChanged();
                }
                catch (Exception)
                {
                    vcaConfigData.Buffer = oldBuffer;
                    try
                    {
                        tabpage.Data.Config.Configuration = vcaConfigData;
                    }
                    catch (Exception) { }

                    DialogResult result = TopMostMessageBox.Show(tr("The VCA configuration version does not match.") + "\n" +
                                                            tr("Loading of VCA configuration failed.") + "\n" +
                                                            tr("Click 'OK' to continue."),
                                                            tr("VCA Configuration Cannot Be Loaded"),
                                                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                try
                {
                    DialogResult result = TopMostMessageBox.Show(tr("Configuration of the Video Content Analysis (VCA) will be loaded from file.") + "\n" +
                                                                  tr("The changes will be lost.") + "\n" +
                                                                  tr("Click 'Yes' to continue."),
                                                                  tr("Warning"),
                                                                  MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                    if (result == DialogResult.No)
                    {
                        return;
                    }

                    VcaConfiguration fileConfiguration = new VcaConfiguration(buffer);
                    fileConfiguration.BuildContainer();
                    String sod = DynLayoutTools.GPV_sodAvailable(null, tabpage.m_parent.Info.IDynParentControl.IResourceView, "");
                    // For several cameras the values are written right away (writeConfig true),
                    // with the samples whenever they are available.
                    LoadVcaConfig(target, fileConfiguration, sod == "True", true);
                }
                catch (Exception)
                {
                    DialogResult newresult = TopMostMessageBox.Show(tr("The VCA configuration version does not match.") + "\n" +
                                                            tr("Loading of VCA configuration failed.") + "\n" +
                                                            tr("Click 'OK' to continue."),
                                                            tr("VCA Configuration Cannot Be Loaded"),
                                                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Takes values from a parsed file configuration into this panel and, with writeConfig,
        /// writes them to every camera whose container module id matches the file. Cameras with
        /// another id are listed in an error dialog. Each camera's scenario is cleared to 255
        /// because the loaded values replace any scenario.
        /// </summary>
        private void LoadVcaConfig(IDynControl ctrl, VcaConfiguration config, bool updateSOD, bool writeConfig)
        {
            VcaConfigAlarmBitMask alarmMask = config.GetAlarmMask();
            if (alarmMask != null)
            {
                m_viprocAlarmMask = new ViprocAlarm(alarmMask.Mask);
            }

            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
            {
                return;
            }
            // Reset template scenario
            foreach (KeyValuePair<DeviceValueKey, DeviceValueContainer> pair in tabpage.DeviceValueContainer)
            {
                pair.Value.TemplateScenario = 255;
            }

            if (updateSOD)
            {
                // Update detector params
                IVcaConfiguration detectorParams = config.GetContainer(Ids.DetectorParamsContainer);

                // With updateSOD, a file without detector parameters falls back to a fixed default
                // byte block.
                if (detectorParams != null)
                {
                    m_viprocDetectorParams = detectorParams;
                }
                else
                {
                    Byte[] detectorDefault = { 2, 0, 0, 1, 0, 0, 0, 0 };
                    m_viprocDetectorParams = new VcaConfiguration(detectorDefault);
                }
            }

            if (m_showAggDebounceTime)
            {
                Byte aggregationTime = config.GetAggregationTime();
                m_aggregationTime = aggregationTime;

                m_sliderAggregationTime.Reset();
                // The slider shows a tenth of the stored time, and the debounce time is taken only
                // from motion configurations.
                m_sliderAggregationTime.ValueString = (m_aggregationTime / 10).ToString();
                ShowAggregationSlider(m_aggregationTime/10);

                if (config.IsMotion())
                {
                    m_isLoaded = true;
                    Byte motionDebounceTime = config.GetMotionDebounceTime();
                    m_motionDebounceTime = motionDebounceTime;
                }
            }

            if (writeConfig)
            {
                IVcaConfiguration viproc = config.GetViproc();
                IVcaConfiguration dwController = config.GetOperator();

                String invalidTargets = "";

                // Copies of the module and operator blocks are made 4 bytes longer than their
                // data; the extra bytes stay zero.
                Byte[] temp = new Byte[viproc.Length + 4];
                System.Buffer.BlockCopy(viproc.Buffer, 0, temp, 0, (Int32)viproc.Length);
                Byte[] dw = new Byte[dwController.Length + 4];
                System.Buffer.BlockCopy(dwController.Buffer, 0, dw, 0, (Int32)dwController.Length);

                VcaConfiguration configuration = new VcaConfiguration(temp);
                // The sample tag is taken out of the module copy and exported to files, so the
                // parameter block written to the cameras carries no samples.
                VcaSODSampleZipFile sodfile = (VcaSODSampleZipFile)configuration.GetTag(Ids.SodSampleCollection);
                configuration.RemoveTag(Ids.SodSampleCollection);
                List<Camera> cameras = new List<Camera>();
                foreach (KeyValuePair<DeviceValueKey, DeviceValueContainer> pair in tabpage.DeviceValueContainer)
                {
                    Camera cam = null;
                    if (pair.Key.Device.TryGetCamera(pair.Key.Line, out cam))
                    {
                        // Only cameras whose container's module id equals the file's module id are
                        // written; the others end up in invalidTargets as name and URL lines.
                        if (pair.Value.ViprocId == viproc.Id)
                        {
                            cameras.Add(cam);
                        }
                        else
                        {
                            invalidTargets += cam.Name + " (" + cam.Device.URL?.ToString() + ")\n";
                        }
                    }
                }

                Dictionary<String, Handler> handlers = new Dictionary<String, Handler>();

                // isSave false: completion neither resets the cameras' VCA configuration nor
                // treats this as a save, and then raises the control's saved event.
                MultipleResponseInvoker multipleResponseInvoker = new MultipleResponseInvoker(ctrl.SendEventValueSaved, handlers, m_parent, false);
                Device.ValueResponseEvent response = multipleResponseInvoker.OnResponse;

                if (cameras.Count > 0)
                {
                    if (m_viprocDetectorParams != null)
                    {
                        handlers.Add(ViprocDetectorParams, new Handler(DetectorParams(m_viprocDetectorParams.Buffer), cameras.Count));
                        SaveCamerasValue(ViprocDetectorParams, m_viprocDetectorParams.Buffer, handlers[ViprocDetectorParams], cameras, response);                    
                    }

                    if (m_viprocAlarmMask != null)
                    {
                        handlers.Add(ViprocAlarmMask, new Handler(OnViprocAlarmMaskWritten, AlarmMask(m_viprocAlarmMask.Payload), cameras.Count));
                        SaveCamerasValue(ViprocAlarmMask, m_viprocAlarmMask.Payload, handlers[ViprocAlarmMask], cameras, response);
                    }

                    if (m_showAggDebounceTime)
                    {
                        handlers.Add(ViprocAlarmAggregationTime, new Handler(OnViprocAlarmAggregationTimeWritten, m_sliderAggregationTime, cameras.Count));
                        SaveCamerasValue(ViprocAlarmAggregationTime, m_aggregationTime, handlers[ViprocAlarmAggregationTime], cameras, response);

                        if (config.IsMotion())
                        {
                            // The debounce time is written as 0 when the file has a script tag.
                            Byte val = ((config.GetScriptTag() == null) ? m_motionDebounceTime : (byte)0);
                            handlers.Add(ViprocMotionDebounceTime, new Handler(OnViprocMotionDebounceTimeWritten, MotionDebounceTime(val), cameras.Count));
                            SaveCamerasValue(ViprocMotionDebounceTime, val, handlers[ViprocMotionDebounceTime], cameras, response);
                        }   
                    }
                    handlers.Add(ViprocParams, new Handler(OnViprocParamsWritten, ViprocParamsCtrl(configuration.Buffer), cameras.Count));
                    SaveCamerasValue(ViprocParams, configuration.Buffer, handlers[ViprocParams], cameras, response);
                    // Sample folders are cleared before export, so each camera ends up with only
                    // the file's samples.
                    clearSODPath(cameras);

                    if (sodfile != null)
                    {
                        sodfile.Export(GetSodPaths(cameras));
                    }
                    if (m_viprocDetectorParams != null)
                    {
                        m_viprocDetectorParams.RemoveTag(Ids.SodSampleCollection);
                        // The detector parameters are written a second time without the sample
                        // tag. The existing handler's count is raised by the camera count, so with
                        // 2 cameras it waits for 4 answers.
                        if (handlers.ContainsKey(ViprocDetectorParams))
                        {
                            DetectorParams(m_viprocDetectorParams.Buffer);
                            handlers[ViprocDetectorParams].requestCount += cameras.Count;
                        }
                        else
                        {
                            handlers.Add(ViprocDetectorParams, new Handler(DetectorParams(m_viprocDetectorParams.Buffer), cameras.Count));
                        }
                        SaveCamerasValue(ViprocDetectorParams, m_viprocDetectorParams.Buffer, handlers[ViprocDetectorParams], cameras, response);
                    }

                    handlers.Add(VcdOperatorParams, new Handler(OperatorParams(dw), cameras.Count));
                    SaveCamerasValue(VcdOperatorParams, dw, handlers[VcdOperatorParams], cameras, response);
                }

                // Called even when no camera matched; with no handlers the completion callback
                // runs at once.
                multipleResponseInvoker.RequestsSent();

                if (invalidTargets != "")
                {
                    DialogResult result = TopMostMessageBox.Show(tr("The VCA configuration version does not match.") + "\n" +
                                                                tr("Loading of VCA configuration failed for following cameras:") + "\n" +
                                                                invalidTargets +
                                                                tr("Click 'OK' to continue."),
                                                                tr("VCA Configuration Cannot Be Loaded"),
                                                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// save settings to file
        /// </summary>
        private void m_buttonSaveSettings_Click(IDynControl control)
        {
            // Saves the current configuration to a file. It requires a synced connection with a
            // non-empty configuration, and it packs the first camera's samples in first through
            // UpdateConfiguration(true).
            string filename = "";

            TabPageVideo tabpage = m_parent;
            if (tabpage == null)
            {
                return;
            }

            if (tabpage.Data == null || tabpage.Data.ConnectionState != Ixdalin.VideoSDK.Live.VcaConfigStates.SyncedAndEnabled)
            {
                return;
            }

            if (tabpage.Data.Config == null)
            {
                return;
            }

            try
            {
                if (tabpage.Data.Config.Configuration == null)
                {
                    return;
                }

                if (tabpage.Data.Config.Configuration.BufferSize == 0)
                {
                    return;
                }
            }
            catch (Exception x)
            {
                Britetec.Util.Logger.LogError("ViprocModeControlManual.m_buttonSaveSettings_Click: " + x.Message);
                return;
            }

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "configuration files (*.iva)|*.iva|All files (*.*)|*.*";
            saveFileDialog.FileName = "vca_config.iva";
            if (saveFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            filename = saveFileDialog.FileName;

            // UpdateConfiguration also copies the current aggregation, debounce and mask values
            // into m_configuration, so the file matches the panel.
            UpdateConfiguration(true);
            {
                if (m_configuration != null)
                {
                    Byte[] buffer = m_configuration.Buffer;

                    if (buffer != null && buffer.Length > 0)
                    {
                        try
                        {
                            // The buffer is written as it is, the same format the load button
                            // reads back; write errors are only logged.
                            FileStream writer = new FileStream(filename, FileMode.Create);
                            writer.Write(buffer, 0, buffer.Length);
                            writer.Close();
                        }
                        catch (Exception e)
                        {
                            Britetec.Util.Logger.LogError("ViprocModeControlManual.m_buttonSaveSettings_Click: " + e.Message);
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Subscribes to one message code from one device and raises prePositionChanged when an
        /// analytics message reports a scene as reached. Dispose removes the subscription.
        /// </summary>
        private class BiComConsumer : IMessageConsumer, IDisposable
        {
            public const OpCode CONF_BICOM_COMMAND = (OpCode)0x09A50C30;

            private IDevice m_device;

            public event Action<int> prePositionChanged;

            /// <summary>
            /// The device must not be null: the constructor subscribes on it directly, with the
            /// given sync object for marshalling.
            /// </summary>
            public BiComConsumer(IDevice device, ISynchronizeInvoke sync)
            {
                m_device = device;
                device.SubscribeMessage(this, new OpCode[] { CONF_BICOM_COMMAND }, sync);
            }

            public enum PrePossitionType
            {
                SceneErased = 0,
                SceneInvoked = 1,
                SceneReached = 2,
                SceneDeparted = 3,
                AllScenesErased = 4
            }

            public void Dispose()
            {
                m_device.UnSubscribeMessage(this);
            }

            /// <summary>
            /// Reads a 16-bit server type, a 16-bit id and an operation byte, which needs at least
            /// 5 bytes. For analytics messages with id 304 it then needs 4 more bytes for a 16-bit
            /// pre-position and a 16-bit type, so a 9-byte message is enough.
            /// </summary>
            public void MessageReceived(IDevice device, OpCode opCode, UInt16 num, object val)
            {
                byte[] msg = val as byte[];

                if (msg != null && msg.Length >= 5)
                {
                    int pos = 0;
                    BiComServerType btype = (BiComServerType)ArrayMethods.ReadUint16(msg, ref pos);
                    UInt16 bid = ArrayMethods.ReadUint16(msg, ref pos);
                    BiComOperation bop = (BiComOperation)msg[pos++];

                    if (btype == BiComServerType.Analytics &&
                        bid == 304 &&
                        (msg.Length - pos) >= 4)
                    {
                        UInt16 prePossition = ArrayMethods.ReadUint16(msg, ref pos);
                        PrePossitionType type = (PrePossitionType)ArrayMethods.ReadUint16(msg, ref pos);

                        // Only SceneReached raises the event; the other types are ignored.
                        if (type == PrePossitionType.SceneReached)
                        {
                            prePositionChanged?.Invoke(prePossition);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Tracks one value written to several cameras. It counts successes and failures until they
        /// reach requestCount, then runs either the success callback with the controls' saved
        /// events, or the error callback.
        /// </summary>
        private class Handler
        {
            public Device.ValueResponseEvent response;
            public Device.ValueResponseEvent error;
            public IEnumerable<IDynControl> controls;
            /// <summary>
            /// Expected answers; a count of 0 makes the handler done immediately.
            /// </summary>
            public int requestCount;
            public int currentCount;
            public int errorCount;
            private TabPageVideo parent;
            private String id;
            private object val;
            private ValueOptions vo;

            public Handler(IEnumerable<IDynControl> controls, int requestCount)
            {
                // The control sequence is copied into a list so later changes to the source do not
                // affect it.
                this.controls = controls.ToList<IDynControl>();
                this.requestCount = requestCount;
            }

            public Handler(IDynControl control, int requestCount)
            {
                this.controls = new IDynControl[] { control };
                this.requestCount = requestCount;
            }

            public Handler(Device.ValueResponseEvent response, Device.ValueResponseEvent error, IEnumerable<IDynControl> controls, int requestCount)
            {
                this.response = response;
                this.error = error;
                this.controls = controls.ToList<IDynControl>();
                this.requestCount = requestCount;
            }

            public Handler(Device.ValueResponseEvent response, IDynControl control, int requestCount)
            {
                this.response = response;
                this.controls = new IDynControl[] { control };
                this.requestCount = requestCount;
            }

            /// <summary>
            /// Done when every expected answer has come in, successful or not.
            /// </summary>
            public bool IsDone()
            {
                return (errorCount + currentCount) == requestCount;
            }

            private bool SendSaved(IDynControl c)
            {
                c.SendEventValueSaved();
                return true;
            }

            /// <summary>
            /// Keeps the most recent answer's id, value and options, which SendResponse passes on.
            /// </summary>
            public void OnSuccess(TabPageVideo parent, String id, object val, ValueOptions vo)
            {
                this.parent = parent;
                this.id = id;
                this.val = val;
                this.vo = vo;
                currentCount++;                
            }

            /// <summary>
            /// Runs one outcome at most: the success callback when every answer succeeded,
            /// otherwise the error callback or, without one, the parent's write error with the last
            /// error message. For example, 3 expected with 2 successes and 1 failure takes the
            /// error path.
            /// </summary>
            public void SendResponse()
            {
                if (currentCount == requestCount)
                {
                    response?.Invoke(id, val, vo);
                    response = null;
                    // All is used only to walk the list; SendSaved always returns true, so each
                    // control gets the event.
                    controls?.All(SendSaved);
                }
                else if (errorCount + currentCount == requestCount)
                {
                    if (error != null)
                        error(id, val, vo);
                    else
                        parent?.OnWriteError(vo.ErrorMessage);
                    // Nulled so a repeated SendResponse cannot report the same failure twice.
                    error = null;
                }

            }

            public void OnFailure(TabPageVideo parent, String id, object val, ValueOptions vo)
            {
                this.parent = parent;
                this.id = id;
                this.val = val;
                this.vo = vo;
                errorCount++;
               
            }
            
        }
        /// <summary>
        /// Collects the answers to a batch of writes. Answers are moved to the UI thread and routed
        /// to their Handler through ValueOptions.Tag. When all handlers are done, the tab page's
        /// analytics pages are recreated, and then the completion action and each handler's outcome
        /// run.
        /// </summary>
        private class MultipleResponseInvoker
        {
            private TabPageVideo parent;
            private Dictionary<String, Handler> handlers;
            /// <summary>
            /// Completion action, nulled after running so it fires at most once.
            /// </summary>
            private Action onDone;
            /// <summary>
            /// Completion is checked only after this is set, so handlers added later to the same
            /// batch are not skipped by an early completion.
            /// </summary>
            private Boolean requestsSent = false;
            /// <summary>
            /// True for saves: completion then resets the VCA configuration on the resource view's
            /// cameras.
            /// </summary>
            private Boolean isSave;

            public MultipleResponseInvoker(Action onDone, Dictionary<String, Handler> handlers, TabPageVideo parent, Boolean isSave = true)
            {
                this.onDone = onDone;
                this.parent = parent;
                this.handlers = handlers;
                this.isSave = isSave;
            }

            /// <summary>
            /// Marks the batch as fully sent, on the UI thread. If every handler is already done,
            /// or there were none, the completion action runs here directly, without recreating
            /// pages or running the handlers' outcomes.
            /// </summary>
            public void RequestsSent()
            {
                if (parent == null || parent.VCAControl == null || parent.VCAControl.Info.IDynParentControl == null)
                {
                    return;
                }

                // Calls from other threads are posted back through the parent's sync object and
                // return at once.
                if (parent.VCAControl.Info.IDynParentControl.Sync.InvokeRequired)
                {
                    parent.VCAControl.Info.IDynParentControl.Sync.BeginInvoke(new Action(RequestsSent), null);
                    return;
                }

                requestsSent = true;

                if (handlers.Values.All((Handler h) => { return h.IsDone(); }))
                {
                    onDone?.Invoke();
                    onDone = null;
                }
            }

            /// <summary>
            /// Counts one answer for its handler. Answers are ignored when the parent is gone,
            /// while the control is frozen, or when the tag is not a Handler.
            /// </summary>
            public void OnResponse(String id, object val, ValueOptions vo)
            {
                if (parent == null || parent.VCAControl == null || parent.VCAControl.Info.IDynParentControl == null)
                {
                    return;
                }

                // Posted to the UI thread so the counters and the dictionary are only changed
                // there.
                if (parent.VCAControl.Info.IDynParentControl.Sync.InvokeRequired)
                {
                    parent.VCAControl.Info.IDynParentControl.Sync.BeginInvoke(new Device.ValueResponseEvent(OnResponse), new object[] { id, val, vo });
                    return;
                }

                if (parent == null)
                {
                    return;
                }

                if (parent.VCAControl.State == ControlState.Freeze)
                {
                    return;
                }

                Handler handler;
                if ((handler = vo.Tag as Handler) == null)
                {
                    return;
                }
                
                // vo.Error decides whether the answer counts as a failure or a success.
                if (vo.Error)
                {
                    handler.OnFailure(parent, id, val, vo);
                }
                else
                {
                    handler.OnSuccess(parent, id, val, vo);
                }

                if (requestsSent)
                {
                    // Only the answer that completes the last handler, after RequestsSent,
                    // triggers the completion below.
                    if (handlers.Values.All((Handler hcurr) => { return hcurr.IsDone(); } ))
                    {
                        if (isSave)
                        {
                            IResourceView ids = parent.VCAControl.Info.IDynParentControl.IResourceView;
                            ids.Targets.Cameras.ForEach((ISubDevice c) => { (c as Camera)?.VcaConfigReset(); });
                        }
                        // The tamper and metadata pages are recreated first. The completion action
                        // and each handler's SendResponse run in its callback, so the saved events
                        // arrive after the pages are rebuilt.
                        parent.VCAControl.Info.IDynParentControl.DynTabControl.RecreateTabPage(
                            new string[] { "/Analytics/Profile/*/Tamper", "/Analytics/Profile/*/Metadata" },
                            () => {
                                onDone?.Invoke();
                                onDone = null;
                                handlers.Keys.ForEach((String k) =>
                                {
                                    handlers[k].SendResponse();
                                });
                            });
                    }
                }
            }
        }
    }
}
