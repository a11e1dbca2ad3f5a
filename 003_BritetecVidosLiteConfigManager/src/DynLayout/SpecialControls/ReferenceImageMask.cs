using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{

    #region reference image mask

    /// <summary>
    /// TamperDetection4 aka pixel counter alarm polygon mask parser.
    /// </summary>
    public class ReferenceImageMask : PolygonParser
    {
        #region Member Variables

        /// <summary>
        /// Tag id written big-endian as the first two bytes of both the read request and the saved
        /// config block.
        /// </summary>
        public static UInt16 TAG = 78; // VideotecAnalytics.TamperDetection4

        private VcaConfigTamperDetection4 m_opts;

        private byte[] respData;

        private byte[] m_viprocTaggedCfg;

        /// <summary>
        /// Mode table exposed through Modes; key 0 maps to an empty mode string and key 1 to
        /// "active".
        /// </summary>
        protected static Dictionary<UInt32, ModeDescriptor> m_modes = new Dictionary<UInt32, ModeDescriptor>()
        {
            {0, new ModeDescriptor(tr("disabled"), string.Empty)},
        	{1, new ModeDescriptor(tr("enabled"), "active")},            
        };

        private const string colorActive = "3300FF00"; // semi transparent lime
        private const string colorInactive = "33000000"; // semi transparent black

        #endregion


        #region Constructor

        /// <summary>
        /// default constructor, creates parser for tampering detection
        /// </summary>
        public ReferenceImageMask()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// returns translated string
        /// </summary>
        public static new string tr(string text)
        {
            return Translator.Translate("PolygonEditor", text);
        }

        public override PolygonEditor.Mode Mode { get { return PolygonEditor.Mode.ReferenceImageMask; } }

        public override IEnumerable<KeyValuePair<UInt32, PolygonParser.ModeDescriptor>> Modes { get { return m_modes; } }

        /// <summary> set to "PolygonEnabled" (this will disable the NumVertices control 
        /// otherwise NumVertices control would overwrite values for NumberOfVertices)
        /// </summary>
        public override string SupportedModes { get { return "PolygonEnabled"; } }

        /// <summary>
        /// returns the reference image file for "ImageQuery", otherwise the value of the base parser
        /// </summary>
        public override object GetProperty(string name)
        {
            if (name == "ImageQuery")
            {
                return m_referenceImageFile;
            }
            else
                return base.GetProperty(name);
        }

        /// <summary>
        /// property or value changes are not handled by this parser
        /// </summary>
        protected override void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// Counts completed requests: errors go to m_error, successful writes and reads to
        /// m_finished. CheckIO runs after every response, so counters must be updated first.
        /// </summary>
        protected override void Resp(String id, Object val, ValueOptions vo)
        {
            if (vo.Error)
            {
                m_error++;
            }
            else if (!(vo.IsReadOperation))
            {
                // Final write of the assembled mask block issued from SaveData.
                if (id.StartsWith("rcpp:0BAC0C31"))
                {
                    m_finished++;
                }

                // Response to the first write from Save. Only after it arrives does SaveData send
                // the mask data, so the two writes never overlap.
                if (id.StartsWith("rcpp:0A380831"))
                {
                    m_finished++;
                    SaveData(vo.Device);
                }

                if (id.StartsWith("rcpp:0A390831"))
                {
                    m_finished++;
                }
            }
            else
            {
                // The read issued by Load carries both the reference image item and the mask tag
                // in one tagged config response.
                if (id.StartsWith("rcpp:0A420C30"))
                {
                    m_viprocTaggedCfg = (byte[])val;
                    m_finished++;
                }

                // Masks are built only once every expected read has answered; with m_toDo set to 1
                // by Load this is the single tagged config read.
                if (m_finished == m_toDo)
                {
                    CreateMasks();
                }
            }
            CheckIO();
        }

        /// <summary>
        /// Parses the tagged config read by Load into the reference image path and the editor
        /// polygons. Returns without changing the editor on a missing or short response.
        /// </summary>
        private void CreateMasks()
        {
            // Fewer than 4 bytes cannot hold a tagged config header, so nothing is parsed.
            if (m_viprocTaggedCfg == null || m_viprocTaggedCfg.Length < 4) return;

            ViprocTaggedConfig viproc = new ViprocTaggedConfig(m_viprocTaggedCfg);
            if (viproc != null)
            {
                ViprocTaggedConfigItem item = viproc.GetItem(2054); //0x806 imager reference image file name no folder, data should end with 0 byte, but does not!
                if (item != null)
                {
                    // reference image file name
                    string myImageString = System.Text.Encoding.Default.GetString(item.Payload);
                    // The payload is cut at the first NUL if there is one; without one the whole
                    // payload is used as the name.
                    int endOfName = myImageString.IndexOf('\0');
                    if (endOfName >= 0)
                        myImageString = myImageString.Substring(0, endOfName);

                    m_referenceImageFile = "/ext/vol_2/" + myImageString;

                    // reference image string. e.g.
                    // /ext/vol_2/"
                    //message_msg_dateTime_cam_1007_jan-30-2023_1138.jpg

                }


                ViprocTaggedConfigItem itemMask = viproc.GetItem(2988); // VcaConfigTag
                if (itemMask == null || itemMask.Payload == null) return;

                // m_opts is kept because Save later copies its enable flag bytes back unchanged;
                // Save therefore depends on a successful load first.
                m_opts = new VcaConfigTamperDetection4(new VcaConfigTag(itemMask.Payload, (UInt32)0));

                SetProperty("MaskColor", "#000000");

                // Polygon limits for this mask: free polygons, at most 16 vertices each and at
                // most 16 polygons.
                m_rectMode = false;
                m_maxNodes = 16;
                m_maxPolyCount = 16;

                // The editor is cleared and refilled so it mirrors exactly what the camera
                // reported.
                m_editor.Clear();

                for (uint i = 0; i < m_opts.SensitiveArea.SensitivityPolygonMask.NumberOfImageAreas; i++)
                {
                    List<VertexUShort> vertices = new List<VertexUShort>();
                    for (uint j = 0; j < m_opts.SensitiveArea.SensitivityPolygonMask.NumberOfVertices(i); j++)
                        vertices.Add(new VertexUShort((ushort)m_opts.SensitiveArea.SensitivityPolygonMask.VertexX(i, j), (ushort)m_opts.SensitiveArea.SensitivityPolygonMask.VertexY(i, j)));

                    // The area index becomes the polygon id; the cast to byte keeps ids 0..255,
                    // within the 16 polygon limit.
                    Polygon polygon = new Polygon((byte)i, vertices, false);
                    if (m_editor.ContainsKey(polygon.Id))
                    {
                        m_editor[polygon.Id] = polygon;
                    }
                    else
                    {
                        m_editor.Add(polygon.Id, polygon);
                    }
                }
            }
        }

        /// <summary>
        /// Encodes one polygon as 2 header bytes plus 4 bytes per vertex. Fewer than 3 vertices
        /// gives null, which Save then passes to BlockCopy.
        /// </summary>
        protected override byte[] ToByteArray(Polygon polygon)
        {
            if (polygon.Vertices.Count < 3)
            {
                return null;
            }

            // E.g. 4 vertices give 4 * 4 + 2 = 18 bytes.
            int retVal = (polygon.Vertices.Count * 4) + 2;

            byte[] polyNew = new byte[retVal];
            int iPoly = 0;

            // write number of vertices
            polyNew[iPoly++] = (byte)(64 | (byte)(polygon.Vertices.Count - 3));

            // unknown additional byte:
            polyNew[iPoly++] = (byte)0;

            foreach (VertexUShort vert in polygon.Vertices)
            {
                // Each vertex contributes exactly 4 bytes from its ByteArrayValue.
                System.Buffer.BlockCopy(vert.ByteArrayValue, 0, polyNew, iPoly, 4);
                iPoly += 4;
            }

            return polyNew;
        }


        /// <summary>
        /// Always returns null; polygons are built from the tagged config in CreateMasks instead.
        /// </summary>
        protected override Polygon CreatePolygon(byte[] arr, ref int start)
        {
            Polygon retVal = null;

            return retVal;
        }

        /// <summary>
        /// reads all values from the device and draws the vertices of the defined mask polygons in the editor
        /// </summary>
        /// <param name="cameraline">note: coordinates are ALWAYS taken from control line 0</param>
        public override void Load(IDevice device, UInt16 cameraline, Callback loaded, PolygonEditor editor)
        {
            if ((device == null) || (editor == null))
                throw new ArgumentNullException();

            finished = loaded;
            camera = cameraline;

            m_device = device;
            m_editor = editor;
            // One read response is expected before CreateMasks runs.
            m_toDo = 1;

            // read special string: Videotec TamperDetection
            byte[] tag0 = new byte[4];
            int offset = 0;

            // 1. first tag: Videotec TamperDetection
            System.Buffer.BlockCopy(BitConverter.GetBytes(TAG).Reverse().ToArray(), 0, tag0, offset, 2);
            
            // 2. config file: imager reference image 0x806
            ViprocTaggedConfig viprocConfig = new ViprocTaggedConfig((UInt32)m_profile);
            // Item without payload requests the reference image file name.
            viprocConfig.AddItem(2054);

            // 3. config: Videotec TamperDetection
            viprocConfig.AddItem(2988, tag0);

            // A single read carries both requested items; the answer arrives in Resp.
            m_device.ReadDeviceValue(
                (OpCode)172100656, //A420C30,
                camera,
                viprocConfig.GetByteArray(),
                RcpPlusValue.GetRcppDataType((OpCode)172100656), //A420C30,
                GetValueOptions(null));
        }


        /// <summary>
        /// Creates a single polygon, defined by (CCW) vertices, and adds it to the editor 
        /// </summary>
        /// <remarks>
        /// this function (ccw vertices) is only here for backward compatibility
        /// Called to create db entries for already existing polygons with a given id (without any communication).
        /// Added polygons are NOT finished automatically! Throws Exception, if the polygon ID is not unique!
        /// </remarks>
        /// <param name="id">unique polygon ID</param>
        /// <param name="veritices">CCW list of vertices</param>
        public override void Add(byte id, List<VertexUShort> veritices, PolygonEditor editor)
        {
            Polygon p = new Polygon(id, veritices, false);
            // Indexer assignment replaces any polygon already stored under the same id.
            editor[id] = p;
        }

        /// <summary>
        /// Takes all polygons from the editor, parses them, and writes the result to the device.
        /// </summary>
        /// <param name="cameraLine"></param>
        /// <remarks>The first line contains version, cntOfPolygons (2 bytes). 
        /// Each following line contains 1 byte with the vertex count of the polygon, 
        /// followed by the vertices of the polygon from (blind spots): (from 0)
        /// </remarks>
        public override void Save(IDevice device, UInt16 cameraLine, Callback saved, PolygonEditor editor)
        {
            if ((device == null) || (editor == null))
                throw new ArgumentNullException();

            finished = saved;
            camera = cameraLine;
            // Save waits for one write response; SaveData then raises the expectation to 3 (that one included).
            m_toDo = 1;

            // Requires m_opts from a previous Load; a NullReferenceException occurs otherwise.
            // E.g. 2 flag bytes give valueLength 7 and a base length of 13.
            ushort valueLength = (ushort)(5 + m_opts.BytesForEnableFlags);
            ushort length = (ushort)(6 + valueLength);
            byte count = 0;

            // this test assumes that Polygons are defined only consecutively with 0, 1, 2, etc
            // (to avoid having to recalculate/remap IDs)
            if (editor.Values != null)
            {
                editor.Values.ToList().ForEach(item =>
                {
                    if (item.IsDefined)
                    {
                        count++;
                        // Adds 2 header bytes plus 4 per vertex of each defined polygon; the total
                        // is a ushort and wraps if it exceeds 65535.
                        length += (ushort)(item.Vertices.Count * 4 + 2);
                    }

                });
            }

            respData = new byte[length];
            int offset = 0;

            // video tec analytics
            System.Buffer.BlockCopy(BitConverter.GetBytes(TAG).Reverse().ToArray(), 0, respData, offset, 2); // 0x00 0x4E
            offset += 2;

            // 2 configuration size includes the values before the first polygon
            System.Buffer.BlockCopy(BitConverter.GetBytes(length).Reverse().ToArray(), 0, respData, offset, 2);
            offset += 2;

            // 1. byte: maskvalues - copied from d_opts as it was read from camera

            System.Buffer.BlockCopy(m_opts.Payload, 0, respData, offset, valueLength);
            offset += valueLength;

            // 2. byte: mask info: not included

            // then number of polygon masks
            respData[offset++] = 128;
            respData[offset++] = count;

            // polygons
            if (editor.Values != null)
            {
                // Polygons are written in ascending id order, matching the index order they were
                // read in.
                editor.Values.OrderBy(kvp => kvp.Id).ToList().ForEach(item =>
                {
                    if (item.IsDefined)
                    {
                        // the first component (component zero) is the number of sides, minus 3.
                        // 6 bits are used for the number of sides, and thus it can express from 3 to 65 sides.
                        // The upper two bits of the first byte indicate what component data follows.
                        // If both bits are clear, the component contains an array of X,Y points.
                        // If the first bit is set, the second bit is interpreted as a flag indicating whether this is an include or exclude point.

                        ushort polyLength = (ushort)(item.Vertices.Count * 4 + 2);
                        // polyLength must equal the size ToByteArray produces, otherwise the block
                        // would be misaligned.
                        System.Buffer.BlockCopy(ToByteArray(item), 0, respData, offset, polyLength);
                        offset += polyLength;
                    }
                });
            }

            // First write of the save sequence; its response triggers SaveData from Resp.
            device.WriteDeviceValue(
                (OpCode)171444273, // A380831
                cameraLine,
                (int)m_profile,
                GetValueOptions(null)
                );
        }

        /// <summary>
        /// Second stage of Save: writes the assembled block, then the area select value. Both
        /// responses count toward m_toDo, after the first write's response.
        /// </summary>
        public void SaveData(IDevice device)
        {
            if (device == null)
                throw new ArgumentNullException();

            // The first write's response has already been counted, so two more are expected.
            m_toDo = 3;

            device.WriteDeviceValue(
                (OpCode)195824689, // BAC0C31
                camera,
                respData,
                GetValueOptions(null)
                );

            device.WriteDeviceValue(
                (OpCode)171509809, // A390831 VCA Area select handler
                camera,
                (int)m_profile,
                GetValueOptions(null));
        }

        #endregion

        private string m_referenceImageFile = string.Empty;
    }


    #endregion
}
