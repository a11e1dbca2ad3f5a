/*
 * Reads one rectangular spot region from the device with Load, turns the 8-byte reply into a
 * four-corner editor polygon in Resp and CreatePolygon, and matches that rectangle against a fixed
 * table of named zones. The "ContrastZone" property then picks a zone: a preset sends its stored
 * 8-byte payload, while "custom" rebuilds the payload from the edited polygon. Editor coordinates
 * are the device values times m_vertexScale, and GetAutoExposureSpotRegionPayload undoes that
 * scale when writing back. Polygon edits are debounced by a one-second Windows Forms timer, which
 * then selects "custom" and asks the control to save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    //============================================================================
    /// <summary>
    /// Polygon parser for auto exposure spot parameters.
    /// </summary>
    //============================================================================
    public class AutoContrastParser : PolygonParser
    {
        /// <summary>
        /// The timer is only started by PolygonChanged, and its tick runs on the UI thread, so the
        /// "custom" save in EditorChangedTimerEventProcessor is not raced by other editor events.
        /// </summary>
        public AutoContrastParser()
        {
            m_editorChangedTimer = new Timer();
            m_editorChangedTimer.Interval = 1000;
            m_editorChangedTimer.Tick += new EventHandler(EditorChangedTimerEventProcessor);
        }

        #region PolygonParser
        //------------------------------------------------------------------------
        //  Mode (PolygonParser)
        //------------------------------------------------------------------------
        public override PolygonEditor.Mode Mode
        {
            get
            {
                return PolygonEditor.Mode.AutoContrast;
            }
        }

        //------------------------------------------------------------------------
        //  Modes (PolygonParser)
        //------------------------------------------------------------------------
        public override IEnumerable<KeyValuePair<uint, ModeDescriptor>> Modes
        {
            get;
        }

        //------------------------------------------------------------------------
        //  SupportedModes (PolygonParser)
        //------------------------------------------------------------------------
        public override string SupportedModes
        {
            get
            {
                return string.Empty;
            }
        }

        //------------------------------------------------------------------------
        //  MaxNodes (PolygonParser) 
        //------------------------------------------------------------------------
        public override byte MaxNodes
        {
            get
            {
                // A spot region is an axis-aligned rectangle, so the editor is limited to its four
                // corners.
                return (byte)4;
            }
        }

        //------------------------------------------------------------------------
        //  Adds a new polygon to RCP+ editor (PolygonParser)
        //------------------------------------------------------------------------
        public override void Add(byte id, List<VertexUShort> vertex, PolygonEditor editor)
        {
        }

        //------------------------------------------------------------------------
        //  Loads all polygons from the device (PolygonParser)
        //------------------------------------------------------------------------
        public override void Load(IDevice device, ushort cameraLine, Callback loaded, PolygonEditor editor)
        {
            // Both arguments are needed later: the device answers through Resp, and Resp writes
            // the new polygon into the editor.
            if (device == null || editor == null)
            {
                throw new ArgumentNullException();
            }
            this.finished = loaded;
            this.camera = cameraLine;
            m_device = device;
            m_editor = editor;
            // Exactly one reply is expected, from the single read request below.
            m_toDo = 1;
            // The read key ends in "01"; Save writes with the "02" key instead.
            device.ReadBiComValue(string.Format("bicom:0004013C{0}as", "01"), GetValueOptions()); // Spot AutoExposure Window
        }

        //------------------------------------------------------------------------
        //  Saves all polygons to device that are assigned to (PolygonParser)
        //------------------------------------------------------------------------
        public override void Save(IDevice device, ushort cameraLine, Callback saved, PolygonEditor editor)
        {
            // Sends whatever m_autoExposureSpotRegion holds at this moment, as set by SetProperty
            // or OnPropertyChanged; it may be the empty array if nothing was chosen yet.
            device.WriteBiComValue(string.Format("bicom:0004013C{0}as", "02"), m_autoExposureSpotRegion, GetValueOptions());
        }

        //--------------------------------------------------------------------
        // (PolygonParser)
        //--------------------------------------------------------------------
        protected override Polygon CreatePolygon(byte[] payload, ref int start)
        {
            Polygon p = null;
            // Any payload other than exactly 8 bytes (four 16-bit values) yields null.
            if (payload == null || payload.Length != 8)
            {
                return p;
            }
            // The four values are x start, y start, x end and y end, in that order, at byte
            // offsets 0, 2, 4 and 6.
            ushort xstart = ConvertArray.ToUInt16(payload, 0);
            ushort ystart = ConvertArray.ToUInt16(payload, 2);
            ushort xend = ConvertArray.ToUInt16(payload, 4);
            ushort yend = ConvertArray.ToUInt16(payload, 6);
            StringBuilder sb = new StringBuilder();
            // Rebuilds the zone list as "key=name" pairs joined by '|', for example
            // "0,0-100,100=Full screen|0,0-100,50=Upper|...", returned through
            // GetProperty("ContrastZoneVM").
            foreach (KeyValuePair<string, GenericContainer2<string, byte[]>> kvp in m_contrastZoneMap)
            {
                if (sb.Length > 0)
                {
                    sb.Append("|");
                }
                sb.Append(kvp.Key + "=" +  kvp.Value.Value1);
            }
            m_contrastZoneValueMap = sb.ToString();
            // Integer division by 100 turns device values into the table's key form; for example
            // 2500,2500,7500,7500 gives "25,25-75,75", which matches the "Center" entry.
            m_contrastZoneValue = string.Format("{0},{1}-{2},{3}", xstart / 100, ystart / 100, xend / 100, yend / 100);
            // Any rectangle that doesn't hit one of the preset keys exactly is reported as the
            // "custom" zone.
            if (!m_contrastZoneMap.ContainsKey(m_contrastZoneValue))
            {
                m_contrastZoneValue = "custom";
            }
            // The product is a float and the cast truncates; for example 5000 × about 3.2767 ≈
            // 16383.5 becomes 16383.
            xstart = (ushort)(xstart * m_vertexScale);
            ystart = (ushort)(ystart * m_vertexScale);
            xend = (ushort)(xend * m_vertexScale);
            yend = (ushort)(yend * m_vertexScale);
            List<VertexUShort> vertices = new List<VertexUShort>();
            // Corners go clockwise from (xstart, ystart), so index 0 and index 2 are opposite
            // corners, which GetAutoExposureSpotRegionPayload depends on.
            vertices.Add(new VertexUShort(xstart, ystart));
            vertices.Add(new VertexUShort(xend, ystart));
            vertices.Add(new VertexUShort(xend, yend));
            vertices.Add(new VertexUShort(xstart, yend));
            p = new Polygon((byte)0, vertices, true);
            // Edits to the polygon's vertices now recompute m_autoExposureSpotRegion through
            // OnPropertyChanged.
            p.PropertyChanged += new PropertyChangedEventHandler(OnPropertyChanged);
            return p;
        }

        //--------------------------------------------------------------------
        // (PolygonParser)
        //--------------------------------------------------------------------
        protected override void Resp(string id, object val, ValueOptions vo)
        {
            // Errors and successes are counted separately, and CheckIO is reached on every path
            // below.
            if (vo.Error)
            {
                m_error++;
            }
            else if (!vo.IsReadOperation)
            {
                // Substring(0, 14) keeps only "bicom:0004013C", so a write reply to the "02" key
                // also matches and is counted as finished.
                if (id.StartsWith(string.Format("bicom:0004013C{0}as", "01").Substring(0, 14)))
                {
                    m_finished++;
                }
            }
            else
            {
                byte[] arr = val as byte[];
                // Replies that are not exactly 8 bytes count as errors, as CreatePolygon accepts
                // only an 8-byte payload.
                if (arr == null || arr.Length != 8)
                {
                    m_error++;
                    CheckIO();
                    return;
                }
                // The full read key, including the "01" suffix, has to match.
                if (id.StartsWith(string.Format("bicom:0004013C{0}as", "01")))
                {
                    int start = 0;
                    Polygon p = CreatePolygon(arr, ref start);
                    // The polygon always gets Id 0, which SetProperty relies on when it reads
                    // m_editor[(byte)0].
                    m_editor[p.Id] = p;
                    // OnPropertyChanged ignores "PolygonColor", so setting it here leaves the
                    // region payload unchanged.
                    m_editor[p.Id].Properties["PolygonColor"] = "3300FF00";
                    m_rectMode = true;
                    m_finished++;
                }
            }
            CheckIO();
            // After a write completes, the control reloads its values so that it shows what the
            // device now holds.
            if (!vo.IsReadOperation) { m_control.LoadValues(); }
        }

        //------------------------------------------------------------------------
        //  Transforms a polygon to a byte array (PolygonParser)
        //------------------------------------------------------------------------
        protected override byte[] ToByteArray(Polygon polygon)
        {
            return null;
        }

        //--------------------------------------------------------------------
        // (PolygonParser)
        //--------------------------------------------------------------------
        public override object GetProperty(string name)
        {
            // "ContrastZone" returns the key found by CreatePolygon, or the one chosen later
            // through SetProperty, since the base class stores it too.
            switch (name)
            {
                case "ContrastZoneVM":
                    return m_contrastZoneValueMap;
                case "ContrastZone":
                    return m_contrastZoneValue;
            }
            return base.GetProperty(name);
        }

        //--------------------------------------------------------------------
        // Maps vertex values from a polygon to the Auto Exposure Spot
        // region byte array payload.  Vertices are expected to be 0-10000 range.
        //--------------------------------------------------------------------
        private byte[] GetAutoExposureSpotRegionPayload(Polygon p)
        {
            // Returns an empty array for fewer than four vertices; SetProperty checks for length 8
            // before it adjusts the bytes.
            if (p == null || p.Vertices == null || p.Vertices.Count < 4)
            {
                return new byte[0];
            }
            // Division undoes the CreatePolygon scaling, and rounding recovers the truncated
            // value; for example 16383 / 3.2767 ≈ 4999.8 gives 5000. Only vertices 0 and 2 are
            // read, as the opposite corners.
            ushort xstart = (ushort)Math.Round(p.Vertices[0].X / m_vertexScale, MidpointRounding.ToEven);
            ushort ystart = (ushort)Math.Round(p.Vertices[0].Y / m_vertexScale, MidpointRounding.ToEven);
            ushort xend = (ushort)Math.Round(p.Vertices[2].X / m_vertexScale, MidpointRounding.ToEven);
            ushort yend = (ushort)Math.Round(p.Vertices[2].Y / m_vertexScale, MidpointRounding.ToEven);
            // Each value is written high byte first: x start, y start, x end, y end.
            return new byte[] { (byte)(xstart >> 8), (byte)(xstart), (byte)(ystart >> 8), (byte)(ystart), (byte)(xend >> 8), (byte)(xend), (byte)(yend >> 8), (byte)(yend) };
        }

        //--------------------------------------------------------------------
        // (PolygonParser)
        //--------------------------------------------------------------------
        public override void SetProperty(string name, string value)
        {
            base.SetProperty(name, value);
            if (name == "ContrastZone")
            {
                // Starts out empty, so an unknown zone key makes the save send an empty payload.
                m_autoExposureSpotRegion = new byte[0];
                if (m_contrastZoneMap.ContainsKey(value))
                {
                    // A preset's array is used directly from the table, not copied; only the
                    // freshly built custom array is changed below.
                    m_autoExposureSpotRegion = m_contrastZoneMap[value].Value2;
                    // Only the "custom" entry has an empty payload, so its region is taken from
                    // the editor's polygon 0.
                    if (m_autoExposureSpotRegion.Length == 0)
                    {
                        Polygon p = m_editor[(byte)0];
                        m_autoExposureSpotRegion = GetAutoExposureSpotRegionPayload(p);

                        // Raises the x start by 100 before saving and writes it back high byte
                        // first; for example 2000 becomes 2100.
                        if (m_autoExposureSpotRegion.Length == 8)
                        {
                            // Adjust X start (custom entries)
                            ushort xstart = ConvertArray.ToUInt16(m_autoExposureSpotRegion, 0);
                            xstart += 100;
                            m_autoExposureSpotRegion[0] = (byte)(xstart >> 8);
                            m_autoExposureSpotRegion[1] = (byte)(xstart);
                        }
                    }
                }
                // The save runs whenever the zone key is set, whether or not the key was found.
                m_control.SaveValues();
            }
        }

        //--------------------------------------------------------------------
        // (PolygonParser)
        //--------------------------------------------------------------------
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            Polygon p = sender as Polygon;
            // Color changes carry no geometry, and a polygon with fewer than four corners can't be
            // mapped to a payload.
            if (p == null || p.Vertices == null || p.Vertices.Count < 4 || args.PropertyName == "PolygonColor")
            {
                return;
            }
            // Only updates the pending payload here; nothing is sent until the next save.
            m_autoExposureSpotRegion = GetAutoExposureSpotRegionPayload(p);
        }

        //--------------------------------------------------------------------
        // (PolygonParser)
        //--------------------------------------------------------------------
        public override void PolygonChanged()
        {
            // Restarting the timer on every change means the tick fires only after one second with
            // no further edits.
            m_editorChangedTimer.Stop();
            m_editorChangedTimer.Start();
        }

        //--------------------------------------------------------------------
        // (PolygonParser)
        //--------------------------------------------------------------------
        void EditorChangedTimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            // Stopping first makes the tick fire once per burst of edits. The zone then switches
            // to "custom", which rebuilds the payload from polygon 0 and saves it.
            m_editorChangedTimer.Stop();
            SetProperty("ContrastZone", "custom");
        }
        #endregion

        //--------------------------------------------------------------------
        #region Class Implementation
        //--------------------------------------------------------------------
        //--------------------------------------------------------------------
        static ushort m_vertexXYMax = 10000;
        /// <summary>
        /// Debounce timer for polygon edits, with a 1000 ms interval set in the constructor.
        /// </summary>
        Timer m_editorChangedTimer;

        /// <summary>
        /// Keys use the "xs,ys-xe,ye" form built in CreatePolygon, and each value pairs a display
        /// name with the payload sent for that preset. The "custom" entry has an empty payload,
        /// which SetProperty treats as "build it from the polygon".
        /// </summary>
        private Dictionary<string, GenericContainer2<string, byte[]>> m_contrastZoneMap = new Dictionary<string, GenericContainer2<string, byte[]>> {
            { "0,0-100,100", new GenericContainer2<string, byte[]>("Full screen", new byte[] {0, 0, 0, 0, 39, 16, 39, 16 })},
            { "0,0-100,50", new GenericContainer2<string, byte[]>("Upper", new byte[] {0, 0, 0, 0, 39, 16, 19, 136}) },
            { "0,50-100,100", new GenericContainer2<string, byte[]>("Lower", new byte[] {0, 0, 19, 136, 39, 16, 39, 16}) },
            { "0,0-50,100", new GenericContainer2<string, byte[]>("Left", new byte[] {0, 0, 0, 0, 19, 136, 39, 16}) },
            { "50,0-100,100", new GenericContainer2<string, byte[]>("Right", new byte[] {19, 136, 0, 0, 39, 16, 39, 16}) },
            { "25,25-75,75", new GenericContainer2<string, byte[]>("Center", new byte[] {9, 196, 9, 196, 29, 76, 29, 76}) },
            { "custom", new GenericContainer2<string, byte[]>("Custom", new byte[0]) }
        };
        /// <summary>
        /// The factor that maps device coordinates (0 to m_vertexXYMax) onto the editor's 0 to
        /// Int16.MaxValue range, about 3.2767.
        /// </summary>
        private float m_vertexScale = ((float)Int16.MaxValue) / AutoContrastParser.m_vertexXYMax;
        private string m_contrastZoneValueMap = string.Empty;
        private string m_contrastZoneValue = string.Empty;
        /// <summary>
        /// The payload that Save sends; it is replaced by SetProperty and OnPropertyChanged.
        /// </summary>
        private byte[] m_autoExposureSpotRegion = new byte[0];
        //--------------------------------------------------------------------
        #endregion
    }
}
