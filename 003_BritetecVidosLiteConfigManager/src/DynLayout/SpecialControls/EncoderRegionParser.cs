/*
 * Loads, edits and saves encoder region polygons, which the device holds as one concatenated
 * buffer of records. Each record has a 12-byte header followed by 4 bytes per vertex. Load issues
 * a single read; Resp walks the reply record by record and has CreatePolygon decode each one into
 * an editor polygon. Save encodes every defined polygon with ToByteArray, in Id order, and writes
 * them back as one buffer. Each polygon carries string properties for mode, color, exclusion,
 * shrink and scene, and a change of mode recolors it from m_colors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA.Tags;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    //============================================================================
    /// <summary>
    /// Polygon parser for encoder ROI parameters.
    /// </summary>
    //============================================================================
    public class EncoderRegionParser : PolygonParser
    {
        /// <summary>
        /// The numeric values 0, 1 and 2 are the mode field stored in bits 1 and 2 of header byte
        /// 2, and also the "PolygonMode" property strings.
        /// </summary>
        public enum RegionMode : uint
        {
            Default,
            Background,
            Objects
        }

        public EncoderRegionParser()
        {
        }

        /// <summary>
        /// Looks up translations in the "PolygonEditor" context; it is used for the mode display
        /// names.
        /// </summary>
        public static string tr(string text)
        {
            return Translator.Translate("PolygonEditor", text);
        }

        #region PolygonParser
        //--------------------------------------------------------------------
        //  Mode (PolygonParser)
        //--------------------------------------------------------------------
        public override PolygonEditor.Mode Mode
        {
            get
            {
                return PolygonEditor.Mode.EncoderRegion;
            }
        }

        //------------------------------------------------------------------------
        //  Modes (PolygonParser)
        //------------------------------------------------------------------------
        public override IEnumerable<KeyValuePair<uint, ModeDescriptor>> Modes
        {
            get
            {
                // Exposes the mode table with its enum keys cast to their numeric ids.
                return m_modesDict.Select(kvp => new KeyValuePair<uint, ModeDescriptor>((uint)kvp.Key, kvp.Value));
            }
        }

        //------------------------------------------------------------------------
        //  SupportedModes (PolygonParser)
        //------------------------------------------------------------------------
        public override string SupportedModes
        {
            get
            {
                return "PolygonMode";
            }
        }

        //------------------------------------------------------------------------
        //  Modes as "id=name|id=name" list
        //------------------------------------------------------------------------
        private string ModesList
        {
            // Builds "id=GUIName" pairs joined by '|' with ids 0, 1 and 2, returned through
            // GetProperty("EncoderRegionsModes").
            get
            {
                StringBuilder sb = new StringBuilder();
                bool first = true;
                foreach (KeyValuePair<RegionMode, ModeDescriptor> kvp in m_modesDict)
                {
                    if (!first)
                    {
                        sb.Append('|');
                    }
                    first = false;
                    sb.Append((uint)kvp.Key);
                    sb.Append('=');
                    sb.Append(kvp.Value.GUIName);
                }
                return sb.ToString();
            }
        }

        //------------------------------------------------------------------------
        //  (PolygonParser)
        //------------------------------------------------------------------------
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            Polygon p = sender as Polygon;
            // Only a change of mode affects the color; all other property changes are ignored.
            if (p == null || args.PropertyName != "PolygonMode")
            {
                return;
            }
            RegionMode eMode = RegionMode.Default;
            // The property holds a numeric string, for example "2", which parses to Objects and
            // sets the color to "33FF0000".
            if (System.Enum.TryParse(p.Properties["PolygonMode"], out eMode))
            {
                p.Properties["PolygonColor"] = m_colors[eMode];
            }
        }

        //------------------------------------------------------------------------
        //  (PolygonParser)
        //------------------------------------------------------------------------
        protected override void Resp(string id, object val, ValueOptions vo)
        {
            if (vo.Error)
            {
                m_error++;
            }
            else if (!vo.IsReadOperation)
            {
                // Only the write opcode's reply counts as finished.
                if (id.StartsWith("rcpp:06230C31n"))
                {
                    m_finished++;
                }
            }
            else
            {
                byte[] arr = val as byte[];
                // A read reply holds every polygon's record back to back.
                if (id.StartsWith("rcpp:06230C30n"))//CMC_RCP_ENCODER_REGION_EXT
                {
                    // A null reply counts as an error, and the method returns after CheckIO
                    // without changing the editor.
                    if (arr == null)
                    {
                        m_error++;
                        CheckIO();
                        return;
                    }
                    // The read counts as finished once, however many records it holds, which
                    // matches the m_toDo of 1 set in Load.
                    m_finished++;
                    byte uiPolygonID = 0;
                    // The loop needs at least a full 12-byte header to be left.
                    for (int start = 0; start + 12 <= arr.Length;)
                    {
                        // The vertex count comes from header byte 3, which is masked to 6 bits on
                        // write.
                        int len = BitTools.GetBits(arr, start + 3, 0, 7);
                        // Stops at a record that would run past the buffer, so a truncated tail is
                        // dropped instead of being read out of range.
                        if (start + 12 + (len * 4) > arr.Length)
                        {
                            break;
                        }
                        // adapt to vidos4 CMC_RCP_ENCODER_POLYGON_EXT and CAM_RCP_ENCODER_POLYGON_EXT
                        Polygon p = CreatePolygon(arr, ref start);
                        // Ids are given in order 0, 1, 2, …, so polygons saved in Id order come
                        // back with the same ids.
                        p.Id = uiPolygonID++;
                        m_editor[p.Id] = p;
                        // Skips the header plus 4 bytes per vertex; for example a 4-vertex record
                        // starting at 0 moves the next start to 28. The skip applies even when
                        // CreatePolygon took the corners from the header.
                        start += 12 + (len * 4);
                        if (start >= arr.Length)
                        {
                            break;
                        }
                    }
                }
            }
            CheckIO();
        }

        //--------------------------------------------------------------------
        //  (PolygonParser)
        //--------------------------------------------------------------------
        protected override Polygon CreatePolygon(byte[] arr, ref int start)
        {
            Polygon p = null;
            // Header layout, matching ToByteArray: byte 0 is the scene, byte 1 holds the excluded
            // bits, byte 2 holds the mode (bits 1 and 2) with the shrink flag in bit 0, and byte 3
            // holds the vertex count.
            byte sceneType = arr[start];//0 == Day, 1 == Night
            byte excluded = BitTools.GetBits(arr, start + 1, 0, 2);
            byte mode = BitTools.GetBits(arr, start + 2, 1, 2);
            bool bigShrink = BitTools.GetBit(arr, start + 2, 0);
            byte length = BitTools.GetBits(arr, start + 3, 0, 7);
            List<VertexUShort> vertices = new List<VertexUShort>();
            int vStart = 0;
            // In rectangle mode, or when the record has no vertex list, the four corners are built
            // from the header's bounding box.
            if (RectMode || length == 0)// For VIDOS2200 & VIDOS2400 and BVIP2400
            {
                // Header bytes 4, 6, 8 and 10 hold x start, x end, y start and y end, so the
                // copies form the corners (xs,ys), (xe,ys), (xe,ye) and (xs,ye), in that order.
                byte[] x = new byte[16];
                System.Buffer.BlockCopy(arr, start + 4, x, 0, sizeof(ushort));
                System.Buffer.BlockCopy(arr, start + 8, x, sizeof(ushort), sizeof(ushort));
                System.Buffer.BlockCopy(arr, start + 6, x, 4, sizeof(ushort));
                System.Buffer.BlockCopy(arr, start + 8, x, 6, sizeof(ushort));
                System.Buffer.BlockCopy(arr, start + 6, x, 8, sizeof(ushort));
                System.Buffer.BlockCopy(arr, start + 10, x, 10, sizeof(ushort));
                System.Buffer.BlockCopy(arr, start + 4, x, 12, sizeof(ushort));
                System.Buffer.BlockCopy(arr, start + 10, x, 14, sizeof(ushort));
                // vStart is passed by ref so that each VertexUShort reads the next 4-byte pair of
                // the scratch buffer.
                for (int i = 0; i < 4; i++)
                    vertices.Add(new VertexUShort(x, ref vStart));
            }
            else // For Vidos4
            {
                // Otherwise, the listed vertices that follow the 12-byte header are used.
                vStart = start + 12;
                for (int i = 0; i < length; i++)
                {
                    vertices.Add(new VertexUShort(arr, ref vStart));
                }
            }

            // The Id is left at 0 here; Resp sets the real one.
            p = new Polygon((byte)0, vertices, RectMode || length == 0);
            RegionMode md = RegionMode.Default;
            // Parses the 2-bit mode as a numeric string; for example 1 gives Background.
            System.Enum.TryParse(mode.ToString(), out md);
            p.Properties["PolygonColor"] = m_colors[md];
            p.Properties["PolygonMode"] = ((byte)md).ToString();
            p.Properties["PolygonExcluded"] = excluded.ToString();
            p.Properties["PolygonShrink"] = bigShrink.ToString();
            p.Properties["PolygonScene"] = sceneType.ToString();
            p.PropertyChanged += new PropertyChangedEventHandler(OnPropertyChanged);
            return p;
        }

        //--------------------------------------------------------------------
        //  (PolygonParser)
        //--------------------------------------------------------------------
        protected override byte[] ToByteArray(Polygon polygon)
        {
            // Each record is the 12-byte header plus 4 bytes per vertex, the same size that Save
            // and Resp compute.
            byte[] arr = new byte[12 + polygon.Vertices.Count * 4];
            byte excluded = 0;
            byte mode = 0;
            bool bigShrink = false;
            byte sceneMode = 0;
            string val = string.Empty;
            // Properties that are missing or don't parse leave their field at 0 or false.
            if (polygon.Properties.TryGetValue("PolygonMode", out val))
            {
                byte.TryParse(val, out mode);
            }
            if (polygon.Properties.TryGetValue("PolygonShrink", out val))
            {
                bool.TryParse(val, out bigShrink);
            }
            if (polygon.Properties.TryGetValue("PolygonExcluded", out val))
            {
                byte.TryParse(val, out excluded);
            }
            if (polygon.Properties.TryGetValue("PolygonScene", out val))
            {
                byte.TryParse(val, out sceneMode);
            }
            // Background regions always have the shrink bit set, whatever the property says.
            if (mode == (uint)RegionMode.Background)
            {
                bigShrink = true;
            }
            arr[0] = sceneMode;// 0 == Day, 1 == Night
            // Only the low 2 bits of the excluded value are kept.
            arr[1] = (byte)(3 & excluded);
            // The mode goes into bits 1 and 2 and shrink into bit 0; for example Objects (2) with
            // no shrink gives 4.
            arr[2] = (byte)(((byte)(3 & mode) << 1) | (bigShrink == true ? 1 : 0));
            // The count is kept to 6 bits, and the polygon count is capped at 12 nodes by Load.
            arr[3] = (byte)(63 & polygon.Vertices.Count);
            int vStart = 12;

            // Without vertices, bytes 4 to 11 stay zero.
            if (polygon.Vertices.Count > 0)
            {
                VertexUShort v = polygon.Vertices.First();
                ushort xstart = v.X;
                ushort ystart = v.Y;

                ushort xend = v.X;
                ushort yend = v.Y;

                // Copies each vertex's 4 bytes in order, starting at offset 12, while tracking the
                // bounding box; for example (100,200) and (300,50) give x 100 to 300 and y 50 to
                // 200.
                foreach (VertexUShort x in polygon.Vertices)
                {
                    Buffer.BlockCopy(x.ByteArrayValue, 0, arr, vStart, 4);
                    if (x.X < xstart)
                        xstart = x.X;
                    if (x.X > xend)
                        xend = x.X;
                    if (x.Y < ystart)
                        ystart = x.Y;
                    if (x.Y > yend)
                        yend = x.Y;
                    vStart += 4;
                }

                // Writes x start, x end, y start and y end at offsets 4, 6, 8 and 10, each as the
                // byte-reversed output of BitConverter, which is the same layout CreatePolygon
                // reads.
                vStart = 4;
                Buffer.BlockCopy(BitConverter.GetBytes(xstart).Reverse().ToArray(), 0, arr, vStart, sizeof(ushort));
                vStart += sizeof(short);
                Buffer.BlockCopy(BitConverter.GetBytes(xend).Reverse().ToArray(), 0, arr, vStart, sizeof(ushort));
                vStart += sizeof(short);
                Buffer.BlockCopy(BitConverter.GetBytes(ystart).Reverse().ToArray(), 0, arr, vStart, sizeof(ushort));
                vStart += sizeof(short);
                Buffer.BlockCopy(BitConverter.GetBytes(yend).Reverse().ToArray(), 0, arr, vStart, sizeof(ushort));
                vStart += sizeof(short);
            }
            return arr;
        }

        //--------------------------------------------------------------------
        // (PolygonParser)
        //--------------------------------------------------------------------
        public override object GetProperty(string name)
        {
            switch (name)
            {
                case "EncoderRegionsModes":
                    return ModesList;
            }
            return base.GetProperty(name);
        }

        //--------------------------------------------------------------------
        // (PolygonParser)
        //--------------------------------------------------------------------
        public override void Load(IDevice device, ushort cameraLine, Callback loaded, PolygonEditor editor)
        {
            if (device == null || editor == null)
            {
                throw new ArgumentNullException();
            }
            this.finished = loaded;
            this.camera = cameraLine;
            m_device = device;
            m_editor = editor;
            // Rectangle mode is on for software versions below (1 << 9) + (1 << 10), which is
            // 1536.
            m_rectMode = device.SWVersionInt < (1 << 9) + (1 << 10);

            // Allows at most 8 polygons of up to 12 nodes each.
            m_maxPolyCount = 8;
            m_maxNodes = 12;

            // Expects the single reply from the read below.
            m_toDo = 1;
            device.ReadDeviceValue((OpCode)102960176u, cameraLine, GetValueOptions());
        }

        //--------------------------------------------------------------------
        // Saves all polygons to device(PolygonParser)
        //--------------------------------------------------------------------
        public override void Save(IDevice device, ushort cameraLine, Callback saved, PolygonEditor editor)
        {
            if (device == null || editor == null)
            {
                throw new ArgumentNullException();
            }
            this.finished = saved;
            this.camera = cameraLine;
            m_toDo = 1;
            int len = 0;
            // First pass: sums the record sizes of defined polygons only, so that the buffer is
            // exactly their total size.
            m_editor.Values.ToList().ForEach(i => len += i.IsDefined ? i.Vertices.Count * 4 + 12 : 0);
            byte[] resp = new byte[len];
            len = 0;
            // Second pass: copies the records in Id order, matching the order Resp uses to give
            // ids back. This uses the m_editor stored by Load, not the editor argument.
            m_editor.Values.OrderBy(kvp => kvp.Id).ToList().ForEach(i =>
            {
                if (i.IsDefined)
                {
                    int junk = i.Vertices.Count * 4 + 12;
                    // Copies exactly one record's size, which is the length of the array
                    // ToByteArray returns.
                    Buffer.BlockCopy(ToByteArray(i), 0, resp, len, junk);
                    len += junk;
                }
            });
            // With no defined polygons this writes an empty buffer, which presumably clears all
            // regions.
            device.WriteDeviceValue((OpCode)102960177u, cameraLine, resp, GetValueOptions());
        }

        //--------------------------------------------------------------------
        // Adds a new polygon to RCP+ editor (PolygonParser)
        //--------------------------------------------------------------------
        public override void Add(byte id, List<VertexUShort> veritices, PolygonEditor editor)
        {
            // New polygons follow the current rectangle mode and start with the Default mode and
            // its color, not excluded and not shrunk.
            Polygon p = new Polygon(id, veritices, RectMode);
            p.Properties["PolygonMode"] = ((uint)(RegionMode.Default)).ToString();
            p.Properties["PolygonColor"] = m_colors[RegionMode.Default];
            p.Properties["PolygonExcluded"] = "0";
            p.Properties["PolygonShrink"] = bool.FalseString;
            // The new polygon takes its scene from the editor's current "PolygonScene" value, with
            // "0" as the fallback when that value is empty.
            string tmp = editor.GetValue("PolygonScene").ToString();
            if (string.IsNullOrEmpty(tmp))
            {
                tmp = "0";
            }
            p.Properties["PolygonScene"] = tmp;
            p.PropertyChanged += new PropertyChangedEventHandler(OnPropertyChanged);
            editor[id] = p;
        }
        #endregion

        //--------------------------------------------------------------------
        #region Class Implementation
        //--------------------------------------------------------------------
        //--------------------------------------------------------------------
        /// <summary>
        /// Polygon colors.
        /// </summary>
        protected static Dictionary<RegionMode, string> m_colors = new Dictionary<RegionMode, string>{
            { RegionMode.Default, "33000000"},
            { RegionMode.Background, "3300FF00"},
            { RegionMode.Objects, "33FF0000" }
        };

        /// <summary>
        /// List with Encoder extended ROI modes.
        /// </summary>
        protected static Dictionary<RegionMode, ModeDescriptor> m_modesDict = new Dictionary<RegionMode, ModeDescriptor> { 
            { RegionMode.Default, new ModeDescriptor(tr("Default"), string.Empty) }, 
            { RegionMode.Background, new ModeDescriptor(tr("Background"), "low") }, 
            { RegionMode.Objects, new ModeDescriptor(tr("Objects"), "high") }
        };
        //--------------------------------------------------------------------
        #endregion
    }
}
