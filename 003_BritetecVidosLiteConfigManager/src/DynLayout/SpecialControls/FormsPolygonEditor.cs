/*
 * Keeps the editor's polygons in step with a property panel control by exchanging VCA
 * configuration byte buffers with it. Outbound, GetVCAConfig packs each defined polygon into a
 * polygon-based sensitivity mask tag and rebuilds the map from VCA area index to editor polygon
 * id. SetProperty then hands that configuration to the panel with Set("config"). Inbound, the
 * panel's configurationChanged event feeds SetVCAConfig, which unpacks the areas and uses the same
 * map to write vertices back onto the editor polygons. Add, Remove and ActivePolygon commands
 * arrive through SetProperty, which changes polygons through the parser while EditingPolygons is
 * true. Map lookups are skipped until GetVCAConfig has run at least once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Ixdalin.VideoSDK.Device;
using Ixdalin.VideoSDK.Live;
using BRITETEC = Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA.Tags;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    // Windows Forms-based polygon editor with VCA (Video Content Analysis) integration
    // Supports: adding, removing and selecting polygons
    // Integration: VCAConfig for video analytics, IPropertyPanel for UI synchronization
    public class FormsPolygonEditor : PolygonEditor
    {
        #region Private Members

        /// <summary>
        /// Dynamic control that hosts the property panel. Commands that change polygons push the
        /// resulting configuration to it with Set("config"), and inbound changes are read back with
        /// Get("VCAConfig").
        /// </summary>
        protected IDynControl m_editor;

        /// <summary>
        /// Maps a VCA mask area index to the editor polygon id it was built from. Areas are
        /// numbered 0, 1, 2 over defined polygons only, so with polygons 2 and 5 defined the map is
        /// {0→2, 1→5}. It is replaced on every GetVCAConfig call and stays null until the first
        /// one, and SetVCAConfig and OnSelectionChanged depend on it.
        /// </summary>
        private Dictionary<Int32, Byte> VCAConfigMap;

        #endregion

        #region Private Methods

        // Set the property panel control and configure event handlers
        public override IDynControl Editor
        {
            set
            {
                m_editor = value;
                // Handlers are attached only when the hosted control implements IPropertyPanel;
                // otherwise the editor is stored but never hears about panel edits or selections.
                if (m_editor.Control != null && m_editor.Control as Controls.DynLayout.SpecialControls.VCA.IPropertyPanel != null)
                {
                    var control = m_editor.Control as Controls.DynLayout.SpecialControls.VCA.IPropertyPanel;
                    control.configurationChanged += OnPolygonEditorChanged;
                    control.selectionChanged += OnSelectionChanged;
                }
            }
        }

        // Find available polygon ID or next sequential ID
        private Int32 GetID()
        {
            // Reuses an existing slot whose polygon is not defined if there is one. Only when no
            // such slot exists and the count is below the parser's limit does it take the current
            // count as a new id. It returns -1 when neither applies, and SetProperty treats that
            // as nothing to add.
            Int32 id = -1;
            Polygon res;
            res = (from p in this.Values.ToList()
                   where !p.IsDefined
                   select p).FirstOrDefault();
            if (res != null)
            {
                id = res.Id;
            }
            else if (this.Count < m_parser.MaxPolyCount)
            {
                id = this.Count;
            }

            return id;
        }

        #endregion

        #region Public Methods

        // Clear all polygons
        public void ClearAll()
        {
            // This calls the hiding Clear, so each polygon is also removed from the parser and
            // disposed before the panel is hidden.
            this.Clear();
            SelectedPolygonIndex = -1;
            if (m_editor != null)
            {
                m_editor.Visible = false;
            }
        }

        public override void SetProperty(string name, string value)
        {
            // Snapshot taken before any change, so the fallthrough path at the end can tell
            // whether the property actually altered the generated configuration.
            LiveVideoConfig oldConfig = GetVCAConfig();
            Int32 id = -1;
            Int32 active = -1;
            IConfigParser c = null;
            bool shouldSendUpdate = false;

            
            if (name == "Add")
            {
                // Add only picks an id here; the polygon itself is created in the shouldSendUpdate
                // block below.
                id = GetID();
                shouldSendUpdate = true;
            }
            else if (name == "Remove")
            {
                if ((object)SelectedPolygon == null || !SelectedPolygon.IsDefined || this.PolygonParser == null || m_editor == null)
                    return;

                // EditingPolygons brackets the parser update and the panel push, and is set back
                // to false before returning.
                EditingPolygons = true;
                // Removal passes the selected id with the shared empty vertex list to the parser
                // instead of calling Remove on the dictionary.
                this.PolygonParser.Add(SelectedPolygon.Id, PolygonEditor.emptyVeritices, this);
                // Selection then moves to the first defined polygon in dictionary enumeration
                // order, or stays -1 if none is left.
                SelectedPolygonIndex = -1;
                foreach (var kvp in this)
                {
                    if (kvp.Value.IsDefined)
                    {
                        SelectedPolygonIndex = kvp.Key;
                        break;
                    }
                }
                m_editor.Set("config", GetVCAConfig());
                EditingPolygons = false;
                return; // Avoid double processing
            }
            else if (name == "ActivePolygon")
            {
                // Switching the active polygon only works in single selection mode; in any other
                // mode the call does nothing, not even the configuration comparison below.
                if (!m_parser.SingleSelectionMode)
                    return;

                if (m_editor == null)
                    return;

                // A non-numeric value makes TryParse leave id at 0 but skips every branch, so only
                // the final comparison runs.
                if (Int32.TryParse(value, out id))
				{
                    // Ids are limited to the byte key range. For example, 3 selects polygon 3,
                    // while -1 or 300 clear the selection and resend the configuration without a
                    // selectGeo option.
                    if (id >= 0 && id <= 255)
                    {
                        active = id;
                        SelectedPolygonIndex = id;
                        Polygon polygon = null;
                        if (base.TryGetValue((byte)id, out polygon))
                        {
                            // An existing defined polygon is just selected and highlighted through
                            // selectGeo. A missing or undefined slot gets a default polygon
                            // created at that id by the block below.
                            if (polygon != null && polygon.IsDefined)
                            {
                                LiveVideoConfig newConfig = GetVCAConfig();
                                newConfig.Options.Add("selectGeo", SelectedPolygonIndex.ToString());
                                m_editor.Set("config", newConfig);
                            }
                            else
                                shouldSendUpdate = true; 
                        }
                        else
                            shouldSendUpdate = true; 
					}
					else
					{
                        SelectedPolygonIndex = -1;
                        LiveVideoConfig newConfig = GetVCAConfig();
                        m_editor.Set("config", newConfig);
                    }
				}
            }
            else
            {
                base.SetProperty(name, value);
            }

            if (shouldSendUpdate)
            {
                // An Add with no free slot reaches this point with -1 from GetID and is dropped.
                if (id == -1 || this.PolygonParser == null || m_editor == null)
                    return;

                // New vertex objects are built from defVeritices, so the shifts below leave the
                // shared default square unchanged.
                List<VertexUShort> veritices = new List<VertexUShort>();
                foreach (var def in PolygonEditor.defVeritices)
                {
                    veritices.Add(new VertexUShort(def));
                }

                // While any defined polygon has a vertex that shares an X or a Y value with any
                // new vertex, every new vertex is shifted by 2047 on both axes. The test is
                // repeated against the shifted values. For example, a defined polygon with a
                // vertex at X 0 moves the corner (0,0) to (2047,2047).
                while (this.Where(existing => existing.Value.IsDefined &&
                                existing.Value.Vertices.Any(v =>
                                    veritices.Any(def => def.X == v.X || def.Y == v.Y)))
                            .Count() > 0)
                {
                    foreach (var v in veritices)
                    {
                        v.X += 2047;
                        v.Y += 2047;
                    }
                }

                EditingPolygons = true;
                // The new polygon is added through the parser and selected. The panel then
                // receives the full configuration, with selectGeo naming that polygon.
                this.PolygonParser.Add((byte)id, veritices, this);
                active = id;
                SelectedPolygonIndex = active;

                LiveVideoConfig newConfig = GetVCAConfig();
                newConfig.Options.Add("selectGeo", SelectedPolygonIndex.ToString());
                m_editor.Set("config", newConfig);
                EditingPolygons = false;
                return;
            }
            // Generic properties reach this point after base.SetProperty. The panel is updated
            // only if the generated configuration differs from the snapshot in some option key,
            // option value or byte buffer.
            LiveVideoConfig updatedConfig = GetVCAConfig();
            bool areDifferent = false;
            if (oldConfig != null && updatedConfig != null)
            {
                // The equal counts and the two-way key checks come first, so when the value
                // comparison runs, oldConfig.Options[kvp.Key] cannot miss.
                if (oldConfig.Options.Count != updatedConfig.Options.Count ||
                    !updatedConfig.Options.Keys.All(key => oldConfig.Options.ContainsKey(key)) ||
                    !oldConfig.Options.Keys.All(key => updatedConfig.Options.ContainsKey(key)) ||
                    !updatedConfig.Options.All(kvp => oldConfig.Options[kvp.Key] == kvp.Value) ||
                    !Enumerable.SequenceEqual(updatedConfig.ByteConfig, oldConfig.ByteConfig))
                {
                    areDifferent = true;
                }
            }
            if (areDifferent)
            {
                // selectGeo is added after the comparison, so a selection on its own never makes
                // the configurations differ.
                if (SelectedPolygonIndex != -1)
                    updatedConfig.Options.Add("selectGeo", SelectedPolygonIndex.ToString());
                m_editor.Set("config", updatedConfig);
            }
        }
        public override object GetValue(string key)
        {
            if (key == PolygonEditorKey)
            {
                return GetVCAConfig();
            }
            else if (key == "AddPossible")
            {
                // This mirrors GetID: adding is possible while the count is below the parser's
                // limit, or when some slot holds an undefined polygon.
                if (this.Count < m_parser.MaxPolyCount)
                    return true;

                foreach (var p in this.Values)
                {
                    if (!p.IsDefined)
                        return true;
                }

                return false;
            }
            else if (key == "RemovePossible" || key == "SetPossible")
            {
                // Removing and setting both require the parser to be enabled and a defined polygon
                // to be selected.
                return (m_parser.Enabled && (object)SelectedPolygon != null && SelectedPolygon.IsDefined);
            }
            else
                return base.GetValue(key);
        }
        #endregion

        #region Event Handlers

        private void OnPolygonEditorChanged(bool valueChanged)
        {
            // The panel's current buffer is pulled from the editor rather than taken from the
            // event argument; anything that is not a byte array is ignored.
            if (!(m_editor.Get("VCAConfig") is byte[] value))
                return;

            // Parse VCA config and update UI accordingly
            SetVCAConfig(value);
        }

        private void OnSelectionChanged(int i, int type)
        {
            // A type of 0 clears the selection. Any other type treats i as a VCA area index and
            // translates it through VCAConfigMap to the editor polygon id. If the index is
            // unknown, the selection stays as it was.
            if (type == 0/*VMSelectionType.Unselected*/)
            {
                SelectedPolygonIndex = -1;
                return;
            }

            if ((object)VCAConfigMap != null)
            {
                Byte id = 0;
                if (VCAConfigMap.TryGetValue(i, out id))
                    SelectedPolygonIndex = id;
            }
        }

        #endregion

        #region Properties Overrides

        public FormsPolygonEditor(IDynControl parent)
        {
            // The parent is used by PolygonParser.GetParser when the parser is first created.
            this.m_parent = parent;
        }

        public FormsPolygonEditor()
        {
        }

        // Convert polygon to VCA byte array format for privacy mask
        // Structure: [Status|NumberOfPoints(6bits)|isRect] + [X,Y coordinates]
        private byte[] PolygonVcaByteArray(Polygon polygon)
        {
            // The buffer holds a two-byte header and four bytes for each vertex slot; with
            // MaxNodes 8 it is 34 bytes.
            Byte[] arr = new Byte[2 + m_parser.MaxNodes * 4];
            BitTools.SetBit(arr, 0, 7, false); // Status bit. vmsmask3.pdf 2.2.7.3
            // The vertex count is stored minus three in six bits of the first byte, so a
            // four-vertex polygon stores 1.
            Byte points = (byte)(polygon.Vertices.Count - 3);            
            if (m_parser.MaxNodes < 3)
                throw new InvalidOperationException();
            BitTools.SetBits(arr, 0, 0, 6, points); // Number of Points - 3
            if (polygon.IsRect)
                BitTools.SetBit(arr, 1, 7, true); // using rectangle
            for (int i=0;i< polygon.Vertices.Count;i++)
            {
                // Vertex i goes to bytes 2+4i through 5+4i. A vertex beyond MaxNodes, or one whose
                // encoded value is shorter than four bytes, fails the check and is left out
                // without an error.
                int startIndex = i * 4 + 2;
                int length = 4;
                
                // Add bounds checking to prevent array index out of bounds
                if (startIndex >= 0 && startIndex < arr.Length && 
                    startIndex + length <= arr.Length && 
                    polygon.Vertices[i].ByteArrayValue.Length >= length)
                {
                    Buffer.BlockCopy(polygon.Vertices[i].ByteArrayValue, 0, arr, startIndex, length);
                }
            }
            return arr;
        }

        // Parse VCA byte array to create polygon from coordinate array
        public bool TryCreateFromVCA(byte[] arr, byte id, uint numberOfVertices, int start, out List<VertexUShort> points)
        {
            // Each area starts with a two-byte header, so vertices are read from start+2, and each
            // VertexUShort constructor advances index past the bytes it consumed.
            int index = start + 2;
            points = new List<VertexUShort>();
            for (int i = 0; i < numberOfVertices; i++)
            {
                points.Add(new VertexUShort(arr, ref index));
            }
            // Each vertex must consume exactly four bytes. With start 10 and 4 vertices, index
            // must end at 28; otherwise an exception is thrown.
            int indexInvariant = 2 + 4 * (int)numberOfVertices + start;
            if (index != indexInvariant)
                throw new InvalidOperationException();

            // The result says whether the points form a defined polygon; points is filled either
            // way.
            return Polygon.IsPolygonDefined(points);
        }

        // Update UI polygons from VCA configuration
        protected void SetVCAConfig(byte[] value)
        {
            // Tag 68 is the polygon-based sensitivity mask read from the panel's buffer, and a
            // buffer without it is treated as an error.
            VcaConfiguration config = new VcaConfiguration(value);

            VcaSensitivityMaskPolygonBased lcfg = config.GetTag(68/*vcaSensitivityMaskPolygonBased*/) as VcaSensitivityMaskPolygonBased;
            if (lcfg == null)
                throw new InvalidOperationException("VCA config doesn't contain tag SensitivityMaskPolygon");

            // Without a map from an earlier GetVCAConfig call the areas cannot be tied to editor
            // polygons, so nothing is applied.
            if (VCAConfigMap == null)
                return;

            // Parse polygons from VCA data
            List<VertexUShort>[] polygons = new List<VertexUShort>[lcfg.NumberOfImageAreas];
            // polygons[i] stays null for each area whose vertices do not form a defined polygon.
            for (byte i = 0; i < lcfg.NumberOfImageAreas; i++)
            {
                List<VertexUShort> points;
                if (TryCreateFromVCA(lcfg.Payload, i, lcfg.NumberOfVertices(i), lcfg.GetImageAreaPos(i), out points))
                    polygons[i] = points;
            }

            // Update polygon display based on selection mode
            var polygonWithValueCount = polygons.Count(x => x != null);

            // In single selection mode only area 0 is mapped. So one defined area, and only one,
            // is written onto the polygon that area 0 came from.
            if (m_parser.SingleSelectionMode)
            {
                byte index;
                if (polygonWithValueCount == 1 && VCAConfigMap.TryGetValue(0, out index))
                {
                    this[index].Vertices = polygons.FirstOrDefault(x => x != null);
                }
            }
            else if (polygonWithValueCount == this.VCAConfigMap.Count)
            {
                // When the counts match, area i is taken to be the polygon it was built from, and
                // its vertices are copied by index.
                for (byte i = 0; i < lcfg.NumberOfImageAreas; i++)
                {
                    byte index;
                    if (polygons[i] != null && VCAConfigMap.TryGetValue(i, out index) && this.ContainsKey(index))
                        this[index].Vertices = polygons[i];
                }
            }
            else
            {
                // Handle polygon count mismatch by matching existing polygons
                Dictionary<byte, int> match = new Dictionary<byte, int>();
                // Otherwise each defined area is paired with the first mapped editor polygon that
                // is not yet paired and has identical vertices. The pairs are keyed by polygon id.
                for (byte i = 0; i < polygons.Length; i++)
                {
                    if (polygons[i] != null)
                    {
                        foreach (var p in this.Where(v => this.VCAConfigMap.Values.Contains(v.Key)))
                        {
                            if (!match.ContainsKey(p.Key) && polygons[i].SequenceEqual(p.Value.Vertices))
                            {
                                match.Add(p.Key, i);
                                break;
                            }
                        }
                    }
                }

                //remove unmatched
                if (polygonWithValueCount < VCAConfigMap.Count)
                {
                    // When areas were deleted in the panel, each mapped polygon left without a
                    // pair is emptied through the parser and the selection is cleared.
                    foreach (var unmatched in this.VCAConfigMap.Where(kvp => !match.ContainsKey(kvp.Value)))
                    {
                        this.PolygonParser.Add(unmatched.Value, PolygonEditor.emptyVeritices, this);
                        SelectedPolygonIndex = -1;
                    }
                }

                //add unmatched polygons
                if (polygonWithValueCount > VCAConfigMap.Count)
                {
                    // When areas were added, each unpaired area becomes a new polygon at an id
                    // from GetID. It is dropped if GetID returns -1 or there is no parser or
                    // editor.
                    for (int i = 0; i < polygons.Length; i++)
                    {
                        if (polygons[i] != null && !match.Values.Contains(i))
                        {
                            var id = GetID();
                            if (id != -1 && this.PolygonParser != null && m_editor != null)
                                this.PolygonParser.Add((byte)id, polygons[i], this);
                        }
                    }
                }
            }

            // The parser is notified once, after the updates of whichever branch ran.
            PolygonParser.PolygonChanged();
        }

        // Generate VCA configuration from UI polygons for device communication
        protected LiveVideoConfig GetVCAConfig()
        {
            // Builds a fresh configuration from the current polygons. Besides returning it, the
            // call rebuilds VCAConfigMap, which later inbound updates rely on.
            LiveVideoConfig vcaConf = new LiveVideoConfig();
            vcaConf.Options = new Dictionary<string, string>();
            vcaConf.PluginID = 327681u; //it is not valid plugin - it is validation and to limit off taking of key frame by it
            vcaConf.VcaDisplayModes = VcaDisplayModes.ShowVcaAll;
            vcaConf.DetectorModes = VcaConfig.DetectorModes.BestShotIndication;
            vcaConf.SupportVcaConfig = true;
            vcaConf.ContextMenuEnabled = false;

            // Create VCA configuration
            VcaConfiguration config = new VcaConfiguration(331522u);
            // With KeepIndex the mask reserves MaxPolyCount areas; otherwise it reserves one for
            // each stored polygon, defined or not. MaxNodes sets how many vertices each area can
            // hold.
            VcaSensitivityMaskPolygonBased lcfg = new VcaSensitivityMaskPolygonBased(this.PolygonParser.KeepIndex ? this.PolygonParser.MaxPolyCount : ((byte)this.Values.Count), this.PolygonParser.MaxNodes);
            VCAConfigMap = new Dictionary<Int32, Byte>();

            Byte vcaIndex = 0;
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            // Map editor polygons to VCA mask areas
            foreach (var val in Values)
            {
                // In single selection mode only the selected polygon is exported, so nothing is
                // exported while the selection is -1.
                if (m_parser.SingleSelectionMode && (SelectedPolygonIndex == -1 || val.Id != SelectedPolygonIndex))
                    continue;

                if (val.IsDefined)
                {
                    string color = string.Empty;
                    // A missing PolygonColor leaves color null, which gives an empty colour after
                    // the colon. With polygons 2 and 5 defined the option reads "0:<colour of
                    // 2>|1:<colour of 5>".
                    val.Properties.TryGetValue("PolygonColor", out color);
                    VCAConfigMap.Add(vcaIndex, val.Id); // Store mapping
                    if (builder.Length > 0)
                        builder.Append('|');
                    builder.AppendFormat("{0}:{1}", vcaIndex, color);
                    lcfg.SetPolygon(vcaIndex, PolygonVcaByteArray(val));
                    vcaIndex++;
                }
            }
            if (builder.Length > 0)
                vcaConf.Options.Add("colorGeo", builder.ToString());

            if (m_parser.ConvexOnly)
            {
                vcaConf.Options.Add("convexOnly", bool.TrueString);
            }
            
            VcaConfigLimits limits = new VcaConfigLimits();
            limits.MaximumNodes = m_parser.MaxNodes;
            limits.RectangleMode = m_parser.RectMode;
            config.AddTag(limits);

            if (m_editor != null && m_editor.Control != null)
            {
                VcaFrameResolution res = new VcaFrameResolution();
                // The frame resolution is the control's current pixel size, cast to 16 bits.
                res.Height = (ushort)m_editor.Control.Height;
                res.Width = (ushort)m_editor.Control.Width;
                config.AddTag(res);

                // Add property panel handle
                Controls.DynLayout.SpecialControls.VCA.IPropertyPanel ppanel = m_editor.Control as Controls.DynLayout.SpecialControls.VCA.IPropertyPanel;
                if (ppanel != null)
                {
                    // The panel's window handle is passed as text in the options.
                    vcaConf.Options.Add("propertyPanel", ppanel.Handle.ToString());
                }
            }

            // The mask tag is added last, after the limits tag and the optional resolution tag.
            config.AddTag(lcfg);
            vcaConf.ByteConfig = config.Buffer;

            return vcaConf;
        }

        #endregion
    }
}
