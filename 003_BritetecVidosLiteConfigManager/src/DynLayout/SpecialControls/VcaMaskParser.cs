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

    #region VcaMaskParser

    /// <summary>
    /// VcaSensitiveArea area mask parser.
    /// </summary>
    /// <remarks>
    /// This tag includes classification areas (that are mapped, but not yet implemented - they should return negative).
    /// </remarks>
    public class VcaMaskParser : PolygonParser
    {
        #region Member Variables

        /// <summary>
        /// Tag id for the sensitive area config item, written big-endian at the start of the
        /// non-protocol-manager save block.
        /// </summary>
        public static UInt16 TAG = 77; // VcaSensitiveArea

        private VcaSensitiveArea m_opts;

        private byte[] respData;

        /// <summary>
        /// Chooses between the protocol manager route and direct tagged config reads and writes;
        /// fixed at construction.
        /// </summary>
        private bool m_useProtocolManager = false;

        protected static Dictionary<UInt32, ModeDescriptor> m_modes = new Dictionary<UInt32, ModeDescriptor>()
        {
            {0, new ModeDescriptor(tr("disabled"), string.Empty)},
        	{1, new ModeDescriptor(tr("enabled"), "active")},            
        };

        private const string colorActive = "3300FF00"; // semi transparent lime
        private const string colorInactive = "33000000"; // semi transparent black

        /// <summary>
        /// The protocol manager route - if m_useProtocolManager is enabled.
        /// </summary>
        /// <remarks>
        /// Protocol manager description:
        /// vca:C004d = VCA sensitive area configuration
        /// vca:C1F9 = VCA sensitive area geometry
        /// vca:C1F3 = VCA sensitive area detect overlaps
        /// vca:C202 = VCA sensitive area max detection time
        /// vca:C1FB = VCA sensitive area min detection time
        /// vca:C1FF = VCA sensitive area false alarm filter
        /// </remarks>
        private string VcaMasksConfig = "vca:C004d";

        #endregion

        #region VcaMaskParser Constructor

        /// <summary>
        /// default constructor, creates parser for VCA sensitive area masks
        /// </summary>
        public VcaMaskParser(bool useProtocolmanger)
        {
            m_useProtocolManager = useProtocolmanger;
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

        public override PolygonEditor.Mode Mode { get { return PolygonEditor.Mode.VcaMask; } }

        public override IEnumerable<KeyValuePair<UInt32, PolygonParser.ModeDescriptor>> Modes { get { return m_modes; } }

        /// <summary> set to "PolygonMode" </summary>
        public override string SupportedModes { get { return "PolygonMode"; } }

        #endregion



        #region Abstract implementations (handling of property/value changes)

        /// <summary>
        /// property or value changes are not handled by this parser
        /// </summary>
        protected override void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// Handles responses from both routes. Reads with the protocol manager id or the tagged
        /// config opcode rebuild the editor; writes only advance m_finished.
        /// </summary>
        protected override void Resp(String id, Object val, ValueOptions vo)
        {
            if (vo.Error)
            {
                m_error++;
            }
            else if (!(vo.IsReadOperation))
            {
                if (id.StartsWith("rcpp:0BAC0C31"))
                {
                    m_finished++;
                }

                if (id.StartsWith("rcpp:0A380831"))
                {
                    m_finished++;
                    SaveData(vo.Device);
                }

                if (id.StartsWith("rcpp:0A390831"))
                {
                    m_finished++;
                }

                // Protocol manager save completion.
                if (id == VcaMasksConfig)
                {
                    m_finished++;
                }
            }
            else
            {
                // Cast assumes every read value here is a byte array; other types throw.
                byte[] arrValue = (byte[])val;

                if (id == VcaMasksConfig)
                {
                    // PM: expecting Payload ("VCA classification area configuration" type VT_VcaClassificationArea for some reason??)

                    if (arrValue == null) return;

                    // The protocol manager payload has no tag header, so the tag is supplied
                    // explicitly here.
                    m_opts = new VcaSensitiveArea(new VcaConfigTag(TAG, arrValue));

                    SetProperty("MaskColor", "#000000");

                    m_rectMode = false;
                    m_maxNodes = 16;
                    m_maxPolyCount = 16;

                    m_editor.Clear();

                    // Rebuilds the editor from the camera data; ids are area indices.
                    for (uint i = 0; i < m_opts.SensitivityPolygonMask.NumberOfImageAreas; i++)
                    {
                        List<VertexUShort> vertices = new List<VertexUShort>();
                        for (uint j = 0; j < m_opts.SensitivityPolygonMask.NumberOfVertices(i); j++)
                        {
                            vertices.Add(new VertexUShort((ushort)m_opts.SensitivityPolygonMask.VertexX(i, j), (ushort)m_opts.SensitivityPolygonMask.VertexY(i, j)));
                        }

                        Polygon polygon = new Polygon((byte)i, vertices, false);
                        // Add after Clear; duplicate ids cannot occur since indices are distinct.
                        m_editor.Add(polygon.Id, polygon);
                    }

                    m_finished++;
                }
                else if (id.StartsWith("rcpp:0A420C30"))
                {
                    // Short or missing responses return without updating m_finished, so completion
                    // is never signalled.
                    if (arrValue == null || arrValue.Length < 4) return;

                    ViprocTaggedConfig viproc = new ViprocTaggedConfig(arrValue);
                    if (viproc != null)
                    {
                        ViprocTaggedConfigItem item = viproc.GetItem(2988);

                        // No null check on the item returned by GetItem.
                        m_opts = new VcaSensitiveArea(new VcaConfigTag(item.Payload, (UInt32)0));

                        SetProperty("MaskColor", "#000000");

                        m_rectMode = false;
                        m_maxNodes = 16;
                        m_maxPolyCount = 16;

                        m_editor.Clear();

                        for (uint i = 0; i < m_opts.SensitivityPolygonMask.NumberOfImageAreas; i++)
                        {
                            List<VertexUShort> vertices = new List<VertexUShort>();
                            for (uint j = 0; j < m_opts.SensitivityPolygonMask.NumberOfVertices(i); j++)
                                vertices.Add(new VertexUShort((UInt16)m_opts.SensitivityPolygonMask.VertexX(i, j), (UInt16)m_opts.SensitivityPolygonMask.VertexY(i, j)));

                            Polygon polygon = new Polygon((byte)i, vertices, false);
                            m_editor.Add(polygon.Id, polygon);
                        }


                        m_finished++;
                    }
                }
            }

            CheckIO();
        }


        /// <summary>
        /// Same polygon encoding as the reference image mask: 2 header bytes plus 4 bytes per
        /// vertex, null for fewer than 3 vertices.
        /// </summary>
        protected override byte[] ToByteArray(Polygon polygon)
        {
            if (polygon.Vertices.Count < 3)
            {
                return null;
            }

            int retVal = (polygon.Vertices.Count * 4) + 2;

            byte[] polyNew = new byte[retVal];
            int iPoly = 0;

            // write number of vertices
            polyNew[iPoly++] = (byte)(64 | (byte)(polygon.Vertices.Count - 3));

            // unknown additional byte:
            polyNew[iPoly++] = (byte)0;

            foreach (VertexUShort vert in polygon.Vertices)
            {
                System.Buffer.BlockCopy(vert.ByteArrayValue, 0, polyNew, iPoly, 4);
                iPoly += 4;
            }

            return polyNew;
        }


        /// <summary>
        /// Always returns null; parsing is done in Resp.
        /// </summary>
        protected override Polygon CreatePolygon(byte[] arr, ref int start)
        {
            Polygon retVal = null;

            return retVal;
        }
        #endregion

        #region VcaMaskParser Methods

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
            m_toDo = 1;

            // read special string: VCA
            byte[] tag0 = new byte[4];
            Int32 offset = 0;

            if (m_useProtocolManager)
            {
                // Camera cast yields null if the entry is of another type; the target is still
                // passed on.
                Camera cam = device.Camera[cameraline] as Camera;

                IProtocolManager protocolManager = m_control.Info.ProtocolManager(VcaMasksConfig);
                // Without a protocol manager no read is issued and the loaded callback is not
                // reached through Resp.
                if (protocolManager != null)
                    protocolManager.LoadValue(VcaMasksConfig, GetValueOptions(null), new IoTarget(cam), null);
            }
            else
            {
                // 1. first tag: VCA
                System.Buffer.BlockCopy(BitConverter.GetBytes(TAG).Reverse().ToArray(), 0, tag0, offset, 2);

                // 2. config file: Tagged config
                ViprocTaggedConfig viprocConfig = new ViprocTaggedConfig((UInt32)m_profile);

                // 3. config: VCA
                viprocConfig.AddItem(2988, tag0);

                // Direct route: reads only the mask tag, no reference image item.
                device.ReadDeviceValue(
                    (OpCode)172100656, //A420C30,
                    camera,
                    viprocConfig.GetByteArray(),
                    RcpPlusValue.GetRcppDataType((OpCode)172100656), //A420C30,
                    GetValueOptions(null));
            }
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
            m_toDo = 1;

            // The protocol manager payload has no tag or length header, so it starts at 2 bytes:
            // marker and count.
            if (m_useProtocolManager)
            {
                ushort length = 2;
                byte count = 0;

                if (editor.Values != null)
                {
                    editor.Values.ToList().ForEach(item =>
                    {
                        if (item.IsDefined)
                        {
                            count++;
                            length += (ushort)(item.Vertices.Count * 4 + 2);
                        }

                    });
                }

                respData = new byte[length];
                int offset = 0;

                // then number of polygon masks
                respData[offset++] = 128;
                respData[offset++] = count;

                // polygons
                if (editor.Values != null)
                {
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
                            System.Buffer.BlockCopy(ToByteArray(item), 0, respData, offset, polyLength);
                            offset += polyLength;
                        }
                    });
                }


                // Saving is skipped if there is no resource view, leaving no write to complete.
                if (m_control.Info.IDynParentControl.IResourceView != null)
                {
                    IProtocolManager protocolManager = m_control.Info.ProtocolManager(VcaMasksConfig);
                    if (protocolManager != null)
                    {
                        Camera cam = device.Camera[cameraLine] as Camera;
                        protocolManager.SaveValue(respData, VcaMasksConfig, GetValueOptions(null), new IoTarget(cam), null);
                    }
                }

            }
            else
            {
                // Direct route: 6 base bytes are tag, length, marker and count. E.g. one triangle
                // gives 6 + 14 = 20.
                ushort length = 6;
                byte count = 0;

                if (editor.Values != null)
                {
                    editor.Values.ToList().ForEach(item =>
                    {
                        if (item.IsDefined)
                        {
                            count++;
                            length += (ushort)(item.Vertices.Count * 4 + 2);
                        }

                    });
                }

                respData = new byte[length];
                int offset = 0;

                // vca
                System.Buffer.BlockCopy(BitConverter.GetBytes(TAG).Reverse().ToArray(), 0, respData, offset, 2);
                offset += 2;


                // config item size - counting concerns in this case the entire payload
                System.Buffer.BlockCopy(BitConverter.GetBytes(length).Reverse().ToArray(), 0, respData, offset, 2);
                offset += 2;

                // then number of polygon masks
                respData[offset++] = 128;
                respData[offset++] = count;

                // polygons
                if (editor.Values != null)
                {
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
                            System.Buffer.BlockCopy(ToByteArray(item), 0, respData, offset, polyLength);
                            offset += polyLength;
                        }
                    });
                }

                // First write of the direct save; its response triggers SaveData.
                device.WriteDeviceValue(
                    (OpCode)171444273, // A380831
                    cameraLine,
                    (int)m_profile,
                    GetValueOptions(null)
                    );
            }
        }

        /// <summary>
        /// Second save stage: writes the block assembled by Save, then the area select value,
        /// expecting two responses.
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
    }


    #endregion
}
