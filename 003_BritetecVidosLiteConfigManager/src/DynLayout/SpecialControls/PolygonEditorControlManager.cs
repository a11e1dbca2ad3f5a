/*
 * Drives a polygon editor control and ties it to the dialog's other registered controls. A factory
 * delegate builds the editor. LoadValues and SaveValues send one request batch to the first
 * targeted device, using the camera ID as the sub-device for video-input selections. The editor's
 * callbacks count replies and report errors. After a successful load, SetValues copies editor
 * values into the registered controls, with the Polygons panel's events unhooked while it writes.
 * User edits come back through OnValueChanged, which writes them into the editor. Switching the
 * active polygon may save pending edits and reload before the new index takes effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// T is the editor implementation this manager drives; the two factory methods fix it to the
    /// Forms or the Web variant.
    /// </summary>
    public class PolygonEditorControlManager<T> : DynControlManager<T>
        where T : PolygonEditor
    {
        /// <summary>
        /// A static field in a generic class exists once per closed type T, so the Forms and Web
        /// managers each build and cache their own ClassInfo.
        /// </summary>
        private static ClassInfo m_classInfo;
        private bool m_controlInitialized;
        /// <summary>
        /// One-shot callback that OnValueChanged sets when the active polygon changes while edits
        /// are pending. OnValuesLoaded runs it after a successful load, and it clears itself before
        /// replaying the change.
        /// </summary>
        private Action onValuesLoaded = null;

        public override ClassInfo ClassInfo
        {
            get
            {
                return PolygonEditorControlManager<T>.GetClassInfo();
            }
        }

        /// <summary>
        /// Builds the descriptor on the first call and returns the cached instance afterward. It
        /// registers the name polygonEditor and both factory delegates.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (PolygonEditorControlManager<T>.m_classInfo == null)
            {
                PolygonEditorControlManager<T>.m_classInfo = new ClassInfo();
                PolygonEditorControlManager<T>.m_classInfo.SetName("polygonEditor");
                PolygonEditorControlManager<T>.m_classInfo.SetProperties(DCProperties.CoverGroupOnError);
                PolygonEditorControlManager<T>.m_classInfo.createControl = new ClassInfo.CreateControlDelegate(PolygonEditorControlManager<T>.CreateDynControl);
                PolygonEditorControlManager<T>.m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(PolygonEditorControlManager<T>.CreateWebControl);
            }
            return PolygonEditorControlManager<T>.m_classInfo;
        }

        /// <summary>
        /// The attributes argument is ignored, and this always yields a Forms-based manager
        /// whatever T the caller's class was closed with.
        /// </summary>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new PolygonEditorControlManager<FormsPolygonEditor>((IDynControl c) => { return new FormsPolygonEditor(c); });
        }

        public static IDynControl CreateWebControl(Attributes a)
        {
            return new PolygonEditorControlManager<WebPolygonEditor>((IDynControl c) => { return new WebPolygonEditor(c); });
        }

        /// <summary>
        /// cid, mode and profile are forwarded to the editor and then still fall through to the
        /// base handler. loadValuesEnabled is consumed here and returns before the base sees it.
        /// </summary>
        public override void SetAttribute(string key, string val)
        {
            if (key == "cid")
            {
                this.DControl.SetName(val);
            }
            if (key == "mode")
            {
                this.DControl.SetMode(val);
            }
            if (key == "profile")
            {
                this.DControl.SetProperty(key, val);
            }
            if (key == "loadValuesEnabled")
            {
                LoadValuesEnabled = GuardedConvert.ToBoolean(val);
                return;
            }
            base.SetAttribute(key, val);
        }

        /// <summary>
        /// When false, LoadValues marks the control Loaded without sending any device request.
        /// </summary>
        public bool LoadValuesEnabled { get; set; } = true;

        /// <summary>
        /// Uses reflection, so T must have a public constructor taking one argument that accepts
        /// this manager; otherwise Activator throws.
        /// </summary>
        public PolygonEditorControlManager()
        {
            m_control = (T)Activator.CreateInstance(typeof(T), new object[] { this });
            SupportAutoSave = false;
        }

        /// <summary>
        /// Autosave is turned off in both constructors, so values reach the device only through an
        /// explicit SaveValues.
        /// </summary>
        public PolygonEditorControlManager(Func<IDynControl, T> creator)
        {
            m_control = creator(this);
            SupportAutoSave = false;
        }

        /// <summary>
        /// The subscription made here is removed in Dispose.
        /// </summary>
        public override void FinishControlCreation()
        {
            base.FinishControlCreation();
            (DControl as PolygonEditor).polygonSelectionChanged += OnPolygonSelected;
        }

        /// <summary>
        /// Forwards editor selection only while polygons are being edited, and passes 0 as the
        /// selection type.
        /// </summary>
        private void OnPolygonSelected()
        {
            if (DControl.EditingPolygons)
                 OnSelectionChanged(DControl.SelectedPolygonIndex, 0);
        }

        /// <summary>
        /// The editor's value wins; the base lookup is used only when the editor returns null for
        /// the key.
        /// </summary>
        public override object Get(string key)
        {
            object retVal = DControl.GetValue(key);
            if (retVal == null) retVal = base.Get(key);
            return retVal;
        }

        /// <summary>
        /// The setter is a no-op; only reading the editor's GUIstring value is supported.
        /// </summary>
        public override string GuiValue
        {
            get
            {
                object guiValue = Get("GUIstring");
                return guiValue == null ? null : guiValue.ToString();
            }
            set
            {
            }
        }

        /// <summary>
        /// Completion callback for each load request. While frozen it returns before counting, so
        /// that reply never reaches ReceivedCount. On failure it flags ReadWriteError and reports
        /// either the device status or a group error. It then adds one to ReceivedCount and lets
        /// CheckReceiveStatus decide whether loading is done.
        /// </summary>
        private void ValuesLoad(bool success, StatusInfo statusInfo = null)
        {
            if (State == ControlState.Freeze)
                return;
            if (!success)
            {                
                ReadWriteError = true;
                if (statusInfo != null)
                    ParentControl.SetStatus(statusInfo, true);
                else
                {
                    SetErrorMessageInGroup(ParentControl);
                }
            }

            ReceivedCount++;
            CheckReceiveStatus();
        }

        /// <summary>
        /// Needs exactly one target device; with zero or several it returns without starting a load
        /// or changing state.
        /// </summary>
        public override void LoadValues()
        {
            if (!LoadValuesEnabled)
            {
                SetState(ControlState.Loaded);
                return;
            }

            if (Info.IDynParentControl.IResourceView.Targets.Devices == null || Info.IDynParentControl.IResourceView.Targets.Devices.Count() != 1)
                return;

            // Both resets run before the camera check, so a video-input selection with two cameras
            // leaves the control cleared but not reloaded.
            Reset();
            DControl.Reset();

            // The sub-device is 1 unless video inputs are selected; then it is the single camera's
            // ID, e.g. camera ID 3 gives subDeviceId 3.
            ushort subDeviceId = 1;
            if (Info.IDynParentControl.IResourceView.Targets.SelectionMode == Controls.TargetMode.VideoInputs)
            {
                if (Info.IDynParentControl.IResourceView.Targets.Cameras.Count() != 1)
                {
                    // not supported for other than 1 but handle 0st gracefully
                    return;
                }
                subDeviceId = (ushort)Info.IDynParentControl.IResourceView.Targets.Cameras.First().ID;
            }

            // BeginLoad opens the batch with zero requests; the number returned by the editor's
            // Load is added before EndLoad closes it.
            BeginLoad(0);
            if (!m_controlInitialized)
            {
                m_controlInitialized = true;
            }

            m_requestCount += DControl.Load(Info.IDynParentControl.IResourceView.Targets.Devices.First(), subDeviceId, ValuesLoad);
            EndLoad();
        }

        /// <summary>
        /// Completion callback for each save request. Unlike the load callback, it counts the reply
        /// before reporting any error, and it is not skipped while frozen.
        /// </summary>
        private void ValuesSaved(bool success, StatusInfo info = null)
        {
            if (!success)
                ReadWriteError = true;
            SavedCount++;
            CheckSaveStatus();
            if (!success)
            {
                if (info != null)
                    ParentControl.SetStatus(info, true);
                else
                    SetErrorMessageInGroup(ParentControl);
            }
        }

        /// <summary>
        /// Only an empty or missing device list aborts the save; with several devices, only the
        /// first one is written.
        /// </summary>
        public override void SaveValues()
        {
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null || Info.IDynParentControl.IResourceView.Targets.Devices.Count() == 0)
                return;

            ushort subDeviceId = 1;
            if (Info.IDynParentControl.IResourceView.Targets.SelectionMode == Controls.TargetMode.VideoInputs)
            {
                if (Info.IDynParentControl.IResourceView.Targets.Cameras.Count() != 1)
                {
                    // not supported for other than 1 but handle 0st gracefully
                    return;
                }
                subDeviceId = (ushort) Info.IDynParentControl.IResourceView.Targets.Cameras.First().ID;
            }

            BeginSave();
            m_requestCount += DControl.Save(Info.IDynParentControl.IResourceView.Targets.Devices.First(), subDeviceId, ValuesSaved);
            EndSave();
        }

        /// <summary>
        /// Values go straight into the editor and are not stored by the base manager.
        /// </summary>
        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            DControl.SetValue(id, val, vo);
        }

        protected override void OnValuesSaved()
        {
            IsValueChanged = false;
        }

        /// <summary>
        /// On a successful load, values are pushed to the controls and any pending active-polygon
        /// replay runs. The Polygons control is made visible even when the load failed.
        /// </summary>
        protected override void OnValuesLoaded()
        {
            if (!ReadWriteError)
            {
                SetValues();
                
                // remap this gui
                onValuesLoaded?.Invoke();
            }

            IDynControl polygonControl = GetSlave("Polygons");
            if (polygonControl != null && polygonControl.Control != null)
            {
                polygonControl.Control.Visible = true;
            }
        }

        /// <summary>
        /// Unhooks the selection and parser handlers before base disposal; a missing parser is
        /// tolerated here.
        /// </summary>
        public override void Dispose()
        {
            if (DControl != null)
            {
                DControl.Cleanup();
                (DControl as PolygonEditor).polygonSelectionChanged -= OnPolygonSelected;

                PolygonParser parser = DControl.PolygonParser;
                if (parser != null)
                    parser.PropertyChanged -= OnParserPropertyChanges;
            }
            base.Dispose();
        }

        public override void Freeze(bool on)
        {
            base.Freeze(on);
            DControl.Freeze(on);

            // The parser handler is re-attached only on unfreeze. Removing it first keeps a single
            // subscription, because removing a handler that is not attached does nothing.
            PolygonParser parser = DControl.PolygonParser;

            // ignore changes while freezed
            if (!on)
            {
                // avoid multiple registration
                parser.PropertyChanged -= OnParserPropertyChanges;
                parser.PropertyChanged += OnParserPropertyChanges;
            }
        }

        /// <summary>
        /// Any parser property change re-applies the attribute-driven state of the linked controls.
        /// </summary>
        private void OnParserPropertyChanges(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SetRegistredAttributes();
        }

        /// <summary>
        /// For each registered attribute, the editor value for its key is turned into a string.
        /// invisible sets Visible to the negation, visible sets Visible, enabled sets
        /// AlwaysDisabled, and anything else goes to SetAttribute. Example: val "True" with
        /// invisible hides the target. Because invisible is outside the else-if chain, it is also
        /// passed on to SetAttribute.
        /// </summary>
        protected void SetRegistredAttributes()
        {
            foreach (KeyValuePair<string, List<AttributeInfo>> attrList in m_registredAttibutesByKey)
                foreach (AttributeInfo attr in attrList.Value)
                {
                    IDynControl iDynControl = attr.TargetIDynControl;
                    if (iDynControl != null)
                    {
                        string val = DControl.GetValue(attrList.Key).ToString();

                        if (attr.AttributeName == "invisible")
                        {
                            iDynControl.Visible = val != bool.TrueString;
                        }
                        if (attr.AttributeName == "visible")
                        {
                            iDynControl.Visible = val == bool.TrueString;
                        }
                        else if (attr.AttributeName == "enabled")
                        {
                            iDynControl.AlwaysDisabled = (val == bool.FalseString);
                        }
                        else
                        {
                            iDynControl.SetAttribute(attr.AttributeName, val);
                        }
                    }
                }
        }

        /// <summary>
        /// The listed controls are skipped. Calling with no arguments gives an empty array, so
        /// every control is refreshed. A single null argument excludes nothing either.
        /// </summary>
        protected void SetValues(params IDynControl[] controls)
        {
            SetEventsHandlers(false);

            // performance
            SuspendLayout();

            foreach (KeyValuePair<string, IDynControl> regPair in m_registeredControlsByKey)
            {
                IDynControl iDynControl = regPair.Value;

                if (iDynControl != null)
                {
                    if (controls == null || !controls.Contains(iDynControl))
                    {
                        if (!(iDynControl is DummyDynControl) && iDynControl.ControlObject != null)
                        {
                            iDynControl.Reset();
                            String key = GetKey(iDynControl);
                            // The Polygons control becomes the editor's drawing surface and
                            // receives the whole config object rather than a string, and VCA is
                            // unpaused.
                            if (key == "Polygons")
                            {
                                DControl.Editor = iDynControl;
                                iDynControl.Set("config", DControl.GetValue(key));
                                iDynControl.SetAttribute("pauseVCA", "false");
                            }
                            else
                            {
                                string val = DControl.GetValue(key).ToString();

                                // dynamic button doesnt support value string but only Properties["val"],
                                // so we fall back to dynamic button value string if value string is empty in mask
                                if (iDynControl is DynButton)
                                {
                                    if (string.IsNullOrEmpty(val))
                                        val = iDynControl.ValueString;
                                }
                                // For ActivePolygon, unexpected-value checking is enabled only
                                // when the value is numeric.
                                if (key == "ActivePolygon")
                                    iDynControl.UnexpectedValueCheck = StringTools.IsNumber(val);
                                iDynControl.ValueString = val;
                            }
                        }
                    }
                }
            }
            // PatternColorRGB is shown only for Custom, and BlurPixelizationLevel only for
            // BlurredCPP13.
            IDynControl macolor = GetSlave("MaskColor");
            if (macolor != null)
            {
                GetSlave("PatternColorRGB").Visible = (macolor.ValueString == "Custom");
                GetSlave("BlurPixelizationLevel").Visible = (macolor.ValueString == "BlurredCPP13");
            }

            SetRegistredAttributes();

            // performance
            ResumeLayout();

            SetEventsHandlers(true);
        }

        /// <summary>
        /// Removing with a new delegate instance works because delegates compare equal by target
        /// and method. Nothing happens if no Polygons control is registered or it is not an
        /// IPropertyPanel.
        /// </summary>
        private void SetEventsHandlers(bool enabled)
        {
            IDynControl iDynControl = null;
            if (m_registeredControlsByKey.TryGetValue("Polygons", out iDynControl))
            {
                IPropertyPanel ipp = iDynControl.Control as IPropertyPanel; // the actual control. Propertypanel contains the regions (vca_c and vca_a) where the configuration regios are drawn.
                if (ipp == null)
                    return;
                if (enabled)
                {
                    ipp.configurationChanged += new ConfigChanged(OnPolygonEditorChanged);
                    ipp.selectionChanged += new SelectionChanged(OnSelectionChanged);
                }
                else
                {
                    ipp.configurationChanged -= new ConfigChanged(OnPolygonEditorChanged);
                    ipp.selectionChanged -= new SelectionChanged(OnSelectionChanged);
                }
            }
        }



        public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.RegisterControl(iDynControl, attibuteName, key);
        }

        /// <summary>
        /// Maps the changed control onto an editor property. A MaskColor of Custom is stored as the
        /// PatternColorRGB value, and PatternColorRGB changes are stored under MaskColor. Example:
        /// MaskColor Custom with PatternColorRGB "FF0000" writes MaskColor = "FF0000".
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            base.OnValueChanged(iDynControl);

            string key = GetKey(iDynControl);
            String val = iDynControl.ValueString;
            IDynControl polygonEditor = m_registeredControlsByKey.Values.FirstOrDefault((ctrl) => { return GetKey(ctrl) == "Polygons"; });
            if (key != "Polygons")
            {
                if (key == "MaskColor")
                {
                    GetSlave("PatternColorRGB").Visible = (iDynControl.ValueString == "Custom");
                    GetSlave("BlurPixelizationLevel").Visible = (iDynControl.ValueString == "BlurredCPP13");
                    if (val == "Custom")
                    {
                        val = GetSlave("PatternColorRGB").ValueString;
                    }
                }
                if (key == "PatternColorRGB")
                {
                    key = "MaskColor";
                }
            }

            // The selector never counts as a pending edit itself; instead, unsaved edits on this
            // manager trigger a save or a reload before switching.
            if (key == "ActivePolygon")
            {
                iDynControl.IsValueChanged = false;
                if (IsValueChanged)
                {
                    // Saving values based on the old activePolygon index
                    string index = iDynControl.ValueString;

                    // Captures the new index so it can be re-applied through OnValueChanged once
                    // the reload completes.
                    onValuesLoaded = () =>
                    {
                        onValuesLoaded = null;
                        iDynControl.ValueString = index;
                        OnValueChanged(iDynControl);
                    };

                    if (Info.IDynParentControl.CheckChangedValues(true))
                    {
                        // After saving, the selection changes and a reload runs only if the index
                        // parses. In the branch without a save, the reload runs even when parsing
                        // fails.
                        Info.IDynParentControl.SaveValues((p) =>
                        {
                            int selIndex;
                            if (Int32.TryParse(val, out selIndex))
                            {
                                DControl.SelectedPolygonIndex = selIndex;
                                Info.IDynParentControl.LoadValues(null);
                            }
                        }
                        );
                    }
                    else
                    {
                        Int32 selIndex;
                        if (Int32.TryParse(val, out selIndex))
                        {
                            DControl.SelectedPolygonIndex = selIndex;
                        }
                        Info.IDynParentControl.LoadValues(null);
                    }
                }
                else
                {
                    // With nothing pending, the index is applied directly. Other controls are
                    // refreshed, but the selector and the Polygons panel are skipped.
                    DControl.SetProperty(key, val);
                    SetValues(iDynControl, polygonEditor);
                }
            }
            else if (key != "Polygons")
            {
                // Polygons changes are not written through SetProperty.
                DControl.SetProperty(key, val);
            }

            SetRegistredAttributes();

            // Index controls never mark the manager as changed.
            if (!iDynControl.IsIndexControl)
            {
                SetValueChanged();
            }
        }

        /// <summary>
        /// The valueChanged flag is ignored; every configuration change goes through OnValueChanged
        /// using the registered Polygons control.
        /// </summary>
        private void OnPolygonEditorChanged(bool valueChanged)
        {
            IDynControl iDynControl = null;
            if (m_registeredControlsByKey.TryGetValue("Polygons", out iDynControl))
            {
                OnValueChanged(iDynControl);
            }
        }

        /// <summary>
        /// Both parameters are ignored. Every attribute is pushed raw through SetAttribute, without
        /// the visible and enabled mapping, and then all controls except the Polygons panel are
        /// refreshed.
        /// </summary>
        private void OnSelectionChanged(int i, int type)
        {
            foreach (KeyValuePair<string, List<AttributeInfo>> attrList in m_registredAttibutesByKey)
                foreach (AttributeInfo attr in attrList.Value)
                {
                    IDynControl iDynControl = attr.TargetIDynControl;
                    if (iDynControl != null)
                    {
                        String _value = DControl.GetValue(attrList.Key).ToString();
                        iDynControl.SetAttribute(attr.AttributeName, _value);
                    }
                }

            IDynControl polygonEditor = m_registeredControlsByKey.Values.FirstOrDefault((ctrl) => { return GetKey(ctrl) == "Polygons"; });
            SetValues(polygonEditor);
        }
    }
}
