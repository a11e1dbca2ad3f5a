/*
 * Edits which layout each decoder display uses and which camera or sequence feeds each monitor in
 * that layout, reading and writing the values through device opcodes. Loading runs in three
 * chained stages: LoadValues requests group, keyboard and reconnect data, then OnValuesReceived
 * starts LoadValuesS2 for per-display layout lists and LoadValuesS3 for per-monitor connections,
 * sized by the largest layout of each display. InitGUI fills the display selector, and
 * InitGUILayout then InitGUICamerasSequences build the rows for the shown display from
 * m_valueCollection. OnValueChanged records edits in m_changedControls, and SaveValues turns them
 * into write requests for the shown display only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls {
    public class CmIpMatrixInitialization : CmIpMatrixBase {
        /// <summary>
        /// Shared registration built once by GetClassInfo and returned for every instance.
        /// </summary>
        protected static ClassInfo m_classInfo;

        /// <summary>
        /// Largest monitor count among all layouts of each display, one entry per display in
        /// display order, filled in stage 2 and used to size the stage 3 requests.
        /// </summary>
        private List<int> m_maxMonitorCount = new List<int>();
        /// <summary>
        /// Which load request is outstanding: 1 to 3 while loading, 0 once all stages have
        /// answered; OnValuesReceived dispatches on it.
        /// </summary>
        private int m_loadStage = 0;
        /// <summary>
        /// Number of displays, taken from Screens of the first decoder group item.
        /// </summary>
        private int m_lineCount = 0;
        /// <summary>
        /// Number of monitor rows for the layout currently selected, from GetMonitorCount.
        /// </summary>
        private int m_selMonitorCount = 0;
        /// <summary>
        /// Display whose values the GUI shows and SaveValues writes.
        /// </summary>
        private int m_shownLine = 0;

        /// <summary>
        /// Encoded value maps for the camera and sequence choices, rebuilt per display and swapped
        /// into a row's CameraOrSequence control when its source type changes.
        /// </summary>
        private string m_valMapCamera = "";
        private string m_valMapSalvo = "";

        protected override void OnValueChanged(IDynControl iDynControl) {
            // Events before InitGUI finishes are ignored, so values set while building the GUI are
            // not recorded as edits.
            if (m_guiInitialized == false) return;
            base.OnValueChanged(iDynControl);

            CmTarget cmTarget = ControlManagerTools.Parse(iDynControl);
            switch (cmTarget.Name) {
                case "Display":
                    // If the user chooses to save, the save is started and the rows are not
                    // rebuilt here; otherwise pending edits were discarded and the rows are
                    // rebuilt for the new display. The flag is cleared so the selector itself
                    // never counts as an edit.
                    if (ShallSaveValues()) return;
                    iDynControl.IsValueChanged = false;
                    InitGUILayout();
                    break;

                case "Layout":
                    SetValueChanged();
                    ConfDecoderLayoutList.Item ldi = new ConfDecoderLayoutList.Item(GuardedConvert.ToUInt16(GetSlave("Layout").ValueString, 10));
                    // The row count follows the newly chosen layout, while the current display
                    // selection picks the stored connections used to prefill the rows.
                    m_selMonitorCount = GetMonitorCount(ldi);
                    InitGUICamerasSequences(GuardedConvert.ToInt32(GetSlave("Display").ValueString));
                    m_changedControls.Add(cmTarget.Index, cmTarget.Name, iDynControl.ValueString);
                    break;

                case "MonSrcIsSequence":
                    SetValueChanged();
                    // Changing the source type resets the row to None with the matching value map.
                    SwitchCameraSequence(cmTarget.Index, GuardedConvert.ToBoolean(iDynControl.ValueString));
                    m_changedControls.Add(cmTarget.Index, cmTarget.Name, iDynControl.ValueString);
                    break;

                case "Info":
                    // Info acts as a button: clicking it while it shows a message turns reconnect
                    // on and writes it to the device once; an empty value does nothing.
                    iDynControl.IsValueChanged = false;
                    if (string.IsNullOrEmpty(iDynControl.ValueString))
                        break;
                    if (!m_valueCollection.Reconnect) {
                        m_valueCollection.Reconnect = true;
                        SetReconnect();
                    }
                    break;

                default:
                    // Any other row control, such as CameraOrSequence, is recorded under its
                    // index; this path also writes the reconnect setting.
                    SetValueChanged();
                    SetReconnect();
                    m_changedControls.Add(cmTarget.Index, cmTarget.Name, iDynControl.ValueString);
                    break;
            }
        }

        public override ClassInfo ClassInfo {
            get {
                return GetClassInfo();
            }
        }

        public static IDynControl CreateDynControl(Attributes a) {
            // The attributes are not used; each call makes a new instance.
            return new CmIpMatrixInitialization();
        }

        public static IDynControl CreateDynControlParams() {
            return new CmIpMatrixInitialization();
        }

        public static ClassInfo GetClassInfo() {
            // Built lazily on first use; desktop and web creation both go through
            // CreateDynControl.
            if (m_classInfo == null) {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("cmipmatrixinitialization");
                m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
                m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
            }
            return m_classInfo;
        }

        public override void LoadValues() {
            // Stage 1 clears everything derived from a previous load, then requests the decoder
            // group, keyboard config block 5, monitor groups and reconnect flag; OnValuesReceived
            // continues from the answers.
            m_lineCount = 0;
            m_maxMonitorCount.Clear();
            m_selMonitorCount = 0;

            m_valMapCamera = "";
            m_valMapSalvo = "";

            m_changedControls.Clear();
            m_loadStage = 1;
            m_receiveValuesDone = false;

            List<KeyValuePair<OpCode, ushort>> valuesDef = new List<KeyValuePair<OpCode, ushort>>();
            valuesDef.Add(new KeyValuePair<OpCode, ushort>(OpCode.CFG_3_DecoderGroup, 0));
            valuesDef.Add(new KeyValuePair<OpCode, ushort>(OpCode.CFG_3_KbdConfig, 5));
            valuesDef.Add(new KeyValuePair<OpCode, ushort>(OpCode.CFG_3_MonitorGroups, 0));
            valuesDef.Add(new KeyValuePair<OpCode, ushort>(OpCode.ImageReconnect, 0));
            LoadValues(valuesDef);
        }

        private void LoadValuesS2() {
            // Stage 2 requests, for each display number from 1 to m_lineCount, the list of allowed
            // layouts and the current layout.
            m_loadStage = 2;
            List<RWValueContainer> valuesDef = new List<RWValueContainer>();
            for (ushort line = 1; line <= m_lineCount; ++line) {
                valuesDef.Add(new RWValueContainer(OpCode.CFG_3_DecoderLayoutList, line));
                valuesDef.Add(new RWValueContainer(OpCode.CFG_3_DecoderLayout, line));
            }
            LoadValues(valuesDef);
        }

        private void LoadValuesS3() {
            // Stage 3 requests the camera and sequence connection for every monitor key up to each
            // display's largest layout, so switching layouts later needs no reload.
            // m_receiveValuesDone is set before this last request is sent.
            m_loadStage = 3;
            List<RWValueContainer> valuesDef = new List<RWValueContainer>();
            for (ushort line = 1; line <= m_lineCount; ++line) {
                // m_maxMonitorCount holds one entry per display; a display whose layout list
                // was not found in stage 2 has an entry of 0, so no monitors are requested for
                // it.
                for (ushort monitor = 1; monitor <= m_maxMonitorCount[line - 1]; ++monitor) {
                    // The 1-based monitor key is sent as a 16-bit parameter.
                    var keyParam = ConvertArray.FromUInt16(monitor);
                    valuesDef.Add(new RWValueContainer(OpCode.CFG_3_KbdConnectCamera, line, keyParam, RcppDataType.POctet));
                    valuesDef.Add(new RWValueContainer(OpCode.CFG_3_KbdConnectSalvo, line, keyParam, RcppDataType.POctet));
                }
            }
            m_receiveValuesDone = true;
            LoadValues(valuesDef);
        }

        public override void SaveValues() {
            // Only the display shown (m_shownLine) is written; changes for another display are
            // dropped or confirmed in ShallSaveValues before switching.
            int line = m_shownLine;
            List<RWValueContainer> valuesDef = new List<RWValueContainer>();
            // Works on a copy so the first Layout entry can be removed without changing
            // m_changedControls.
            var changed = new List<ChangedControl>(m_changedControls.Values);
            // Only one layout write is made; the loop stops after the first Layout entry it finds.
            foreach (ChangedControl cc in changed.Where(d => d.ControlId == "Layout")) {
                UInt16 layout = GuardedConvert.ToUInt16(cc.Value, 10);
                valuesDef.Add(new RWValueContainer(OpCode.CFG_3_DecoderLayoutWrite, (ushort)line, ConvertArray.FromUInt16(layout), RcppDataType.None));
                changed.Remove(cc);
                break;
            }
            // Several edits on one row collapse into one write pair, which uses the row's current
            // control values rather than the recorded ones.
            HashSet<int> mons = new HashSet<int>();
            foreach (ChangedControl cc in changed) {
                mons.Add(cc.ControlIndex);
            }
            foreach (int mon in mons) {
                bool isSalvo = GuardedConvert.ToBoolean(GetSlave(ControlManagerTools.ComposeTarget(mon, "MonSrcIsSequence")).ValueString);
                UInt16 cameraOrSequenceId = GuardedConvert.ToUInt16(GetSlave(ControlManagerTools.ComposeTarget(mon, "CameraOrSequence")).ValueString, 10);
                // The unused source type is cleared first by writing 0, then the chosen one is
                // written. The payload is the 1-based monitor key (row index plus 1) followed by
                // the 16-bit id, so row 0 showing sequence 3 gives a camera write of (1, 0) and
                // then a salvo write of (1, 3).
                if (isSalvo) {
                    valuesDef.Add(new RWValueContainer(OpCode.CFG_3_KbdConnectCameraWrite, (ushort)line, ConvertArray.Concat(new byte[][] { ConvertArray.FromUInt16((ushort)(mon + 1)), ConvertArray.FromUInt16(0) }), RcppDataType.None));
                    valuesDef.Add(new RWValueContainer(OpCode.CFG_3_KbdConnectSalvoWrite, (ushort)line, ConvertArray.Concat(new byte[][] { ConvertArray.FromUInt16((ushort)(mon + 1)), ConvertArray.FromUInt16(cameraOrSequenceId) }), RcppDataType.None));
                }
                else {
                    valuesDef.Add(new RWValueContainer(OpCode.CFG_3_KbdConnectSalvoWrite, (ushort)line, ConvertArray.Concat(new byte[][] { ConvertArray.FromUInt16((ushort)(mon + 1)), ConvertArray.FromUInt16(0) }), RcppDataType.None));
                    valuesDef.Add(new RWValueContainer(OpCode.CFG_3_KbdConnectCameraWrite, (ushort)line, ConvertArray.Concat(new byte[][] { ConvertArray.FromUInt16((ushort)(mon + 1)), ConvertArray.FromUInt16(cameraOrSequenceId) }), RcppDataType.None));
                }
            }
            SaveValues(valuesDef);
        }

        /// <summary>
        /// Counts monitor tiles in a layout. Without thumbnails, a vArray of 1 gives 1, otherwise
        /// (vArray + vExtraColumn) * vArray, so vArray 2 and vExtraColumn 1 give 3 * 2 = 6. With
        /// thumbnails it is vArray plus the thumbnail tiles, where each extra column adds
        /// vThumbnails / 2 + 1; vArray 1, vThumbnails 4 and vExtraColumn 1 give 1 + 4 + 3 = 8.
        /// </summary>
        private int GetMonitorCount(ConfDecoderLayoutList.Item layout) {
            if (layout.vThumbnails == 0) {
                if (layout.vArray == 1) {
                    return 1;
                }
                else {
                    return (layout.vArray + layout.vExtraColumn) * layout.vArray;
                }
            }
            int camthumbs = 0;
            if (layout.vExtraColumn > 0) {
                int z = (layout.vThumbnails / 2) + 1;
                camthumbs = layout.vThumbnails + (z * layout.vExtraColumn);
            }
            else {
                camthumbs = layout.vThumbnails;
            }
            return layout.vArray + camthumbs;
        }

        protected override void InitGUI() {
            int i;

            // The Info line is shown only when reconnect is off, inviting a click that enables it.
            if (m_valueCollection.Reconnect == false) {
                GetSlave("Info").Visible = true;
                GetSlave("Info").ValueString = tr("Reconnect on restart is disabled. Click here to enable it.");
                GetSlave("Info").SetAttribute("icon", "exclamation");
            }
            else {
                GetSlave("Info").Visible = false;
            }

            // Display choices are 1 to m_lineCount, and display 1 is always shown first.
            ValueMapCreator valMap = new ValueMapCreator();
            for (i = 1; i <= m_lineCount; ++i) {
                valMap.Add(i.ToString());
            }
            GetSlave("Display").SetAttribute("valuemap", valMap.Create(1));

            int initLine = 1;
            GetSlave("Display").ValueString = initLine.ToString();
            InitGUILayout();

            m_guiInitialized = true;
        }

        private void InitGUILayout() {
            // Remembers the selected display as m_shownLine even when it has no layout list; in
            // that case it returns before touching the layout choices or rows.
            int line = GuardedConvert.ToInt32(GetSlave("Display").ValueString);
            m_shownLine = line;
            ConfDecoderLayoutList ldl = null;
            if (!m_valueCollection.DecoderLayoutList.TryGetValue(line, out ldl)) {
                return;
            }

            ValueMapCreator valMap = new ValueMapCreator();
            foreach (ConfDecoderLayoutList.Item ldi in ldl.Items) {
                string item = "";
                // Labels use the same formula as GetMonitorCount: Single, columns x rows, or array
                // + thumbnails, for example 3x2 or 1+7.
                if (ldi.vThumbnails == 0) {
                    if (ldi.vArray == 1) {
                        item = tr("Single");
                    }
                    else {
                        item = string.Format("{0}x{1}", ldi.vArray + ldi.vExtraColumn, ldi.vArray);
                    }
                }
                else {
                    int camthumbs = 0;
                    if (ldi.vExtraColumn > 0) {
                        int z = (ldi.vThumbnails / 2) + 1;
                        camthumbs = ldi.vThumbnails + (z * ldi.vExtraColumn);
                    }
                    else {
                        camthumbs = ldi.vThumbnails;
                    }

                    item = string.Format("{0}+{1}", ldi.vArray, camthumbs);
                }
                valMap.Add(item, ldi.Value.ToString());
            }
            GetSlave("Layout").SetAttribute("valuemap", valMap.Create(1));

            // A display without a stored layout falls back to value 0.
            UInt16 layout = 0;
            m_valueCollection.DecoderLayout.TryGetValue(line, out layout);
            GetSlave("Layout").ValueString = layout.ToString();
            ConfDecoderLayoutList.Item ldi2 = new ConfDecoderLayoutList.Item(layout);
            m_selMonitorCount = GetMonitorCount(ldi2);

            InitGUICamerasSequences(line);
        }

        private void InitGUICamerasSequences(int line) {
            // Layout is suspended while all rows are rebuilt, so the controls redraw once.
            this.SuspendLayout();
            ValueMapCreator valMap = new ValueMapCreator();
            int monId = 0;
            // Row indices are 0-based; the monitor number shown and the device key are the index
            // plus 1.
            for (int i = 0; i < m_selMonitorCount; ++i) {
                valMap.Add((monId).ToString());
                ++monId;
            }
            SetValmapControls(valMap.Create(1));


            ValueMapCreator valMapCamera = new ValueMapCreator();
            for (ushort cameraKey = 1; cameraKey <= 128; ++cameraKey) {
                ConfKbdConfigCameraStr camera = m_valueCollection.KbdConfig.GetCameraByKey(cameraKey);
                if (camera != null) {
                    string camName = string.Format("{0}) {1}", cameraKey, GetCameraName(camera));
                    // Only keys 1 to 128 that exist in the keyboard config and are within the
                    // licensed channel count are offered; None maps to 0.
                    if (cameraKey <= m_valueCollection.LicensedChannelsInDecoderGroup)
                        valMapCamera.Add(camName, cameraKey.ToString());
                }
            }
            valMapCamera.Add(tr("None"), "0");
            m_valMapCamera = valMapCamera.Create(1);

            ValueMapCreator valMapSalvo = new ValueMapCreator();
            // Sequences use keys 1 to 32.
            for (ushort salvoKey = 1; salvoKey <= 32; ++salvoKey) {
                ConfKbdConfigSalvo2 salvo = m_valueCollection.KbdConfig.GetSalvoByKey(salvoKey);
                if (salvo != null) {
                    string salvoName = string.Format(tr("Sequence {0}"), salvo.Key);
                    valMapSalvo.Add(salvoName, salvoKey.ToString());
                }
            }
            valMapSalvo.Add(tr("None"), "0");
            m_valMapSalvo = valMapSalvo.Create(1);

            monId = 0;
            List<KdbConnectItem> cams = null;
            List<KdbConnectItem> salvos = null;
            m_valueCollection.KbdConnectCamera.TryGetValue(line, out cams);
            m_valueCollection.KbdConnectSalvo.TryGetValue(line, out salvos);
            for (int mon = 1; mon <= m_selMonitorCount; ++mon) {
                GetSlave(ControlManagerTools.ComposeTarget(monId, "Monitor")).ValueString = mon.ToString();

                bool isSrcSet = false;
                // A sequence connection takes precedence; a salvo key of 65535 for this monitor
                // counts as none, so the camera list is checked instead.
                if (salvos != null) {
                    foreach (KdbConnectItem item in salvos) {
                        if (item.MonitorKey == mon) {
                            if (item.CameraSalvoKey == 65535) {
                                break;
                            }
                            GetSlave(ControlManagerTools.ComposeTarget(monId, "CameraOrSequence")).SetAttribute("valuemap", m_valMapSalvo);
                            GetSlave(ControlManagerTools.ComposeTarget(monId, "CameraOrSequence")).ValueString = item.CameraSalvoKey.ToString();
                            GetSlave(ControlManagerTools.ComposeTarget(monId, "MonSrcIsSequence")).ValueString = "True";
                            isSrcSet = true;
                            break;
                        }
                    }
                }

                if (isSrcSet == false && cams != null) {
                    foreach (KdbConnectItem item in cams) {
                        if (item.MonitorKey == mon) {
                            GetSlave(ControlManagerTools.ComposeTarget(monId, "MonSrcIsSequence")).ValueString = "False";
                            GetSlave(ControlManagerTools.ComposeTarget(monId, "CameraOrSequence")).SetAttribute("valuemap", m_valMapCamera);
                            // A camera key of 65535 is shown as None (0). If neither list has an
                            // entry for the monitor, the row's source controls keep their previous
                            // values.
                            if (item.CameraSalvoKey != 65535) {
                                GetSlave(ControlManagerTools.ComposeTarget(monId, "CameraOrSequence")).ValueString = item.CameraSalvoKey.ToString();
                                break;
                            }
                            else {
                                GetSlave(ControlManagerTools.ComposeTarget(monId, "CameraOrSequence")).ValueString = "0";
                                break;
                            }
                        }
                    }
                }
                ++monId;
            }
            this.ResumeLayout();
        }

        private bool ShallSaveValues() {
            // Returns true only when there were edits and the user chose to save, after asking the
            // parent to save; any other answer discards the edits and returns false.
            if (m_changedControls.Count == 0) {
                return false;
            }
            DialogResult dr = TopMostMessageBox.Show(tr("Settings contain unsaved changes.") + "\n" + FormsDynTabPage.InfoText.DoYouWantToSave, FormsDynTabPage.InfoText.Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, null);
            if (dr != DialogResult.Yes) {
                m_changedControls.Clear();
                return false;
            }
            Info.IDynParentControl.SaveValues(null);
            return true;
        }

        private void SwitchCameraSequence(int ctrlIndex, bool isSequence) {
            // The row's choice list is swapped to match the source type and reset to None, since
            // keys of the other type would not match.
            var cc = GetSlave(ControlManagerTools.ComposeTarget(ctrlIndex, "CameraOrSequence"));
            cc.SetAttribute("valuemap", isSequence ? m_valMapSalvo : m_valMapCamera);
            cc.ValueString = "0";
        }

        private void SetReconnect() {
            // Writes 1 to the reconnect setting; OnValueResponse reports the result.
            ValueOptions vo = GetValueOptions(OnValueResponse, null);
            m_device.WriteDeviceValue(OpCode.ImageReconnectWrite, 0, 1, vo);
        }

        private void OnValueResponse(string id, object val, ValueOptions vo) {
            // The response may arrive on another thread, so the Info update is posted through the
            // device manager's synchronizing object. On error the message replaces the Info text;
            // on success Info is hidden.
            EventHandler callback = delegate (object a, EventArgs b) {
                if (string.IsNullOrEmpty(vo.ErrorMessage) == false) {
                    GetSlave("Info").ValueString = string.Format(tr("Error save value: {0}"), vo.ErrorMessage);
                    return;
                }
                GetSlave("Info").Visible = false;
            };
            DeviceManager.SynchronizingObject.BeginInvoke(callback, null);
        }

        protected override void OnValuesReceived() {
            // Stage 1 stops if the decoder group is missing or empty, leaving m_lineCount at 0.
            // Stage 2 records the largest monitor count of each display's layouts in display
            // order, or 0 when a display has no list. Stage 3 ends loading.
            switch (m_loadStage) {
                case 1:
                    ConfDecoderGroup dg = m_valueCollection.DecoderGroup;
                    if (dg == null || dg.Items.Count == 0) {
                        return;
                    }
                    // Only the first decoder group item decides how many displays there are.
                    m_lineCount = dg.Items[0].Screens;
                    LoadValuesS2();
                    break;

                case 2:
                    ConfDecoderLayoutList dll = null;
                    for (int line = 1; line <= m_lineCount; ++line) {
                        if (m_valueCollection.DecoderLayoutList.TryGetValue(line, out dll)) {
                            int maxMonitorCount = 0;
                            foreach (ConfDecoderLayoutList.Item dli in dll.Items) {
                                int mc = GetMonitorCount(dli);
                                if (mc > maxMonitorCount) {
                                    maxMonitorCount = mc;
                                }
                            }
                            m_maxMonitorCount.Add(maxMonitorCount);
                        }
                        else {
                            m_maxMonitorCount.Add(0);
                        }
                    }
                    LoadValuesS3();
                    break;

                case 3:
                    m_loadStage = 0;
                    break;
            }
        }
    }
}
