using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Byte;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    using ModeDescriptor = PolygonParser.ModeDescriptor;
    public class ExposurePriorityParser : PolygonParser
    {
        public static string tr(string text)
        {
            return Britetec.Translator.Translate("PolygonEditor", text);
        }

        public enum RegionAction : uint
        {
            ACTION_EX = 0,
            ACTION_IN = 1,
            ACTION_OFF = 0x63
        }

        public enum AllowedModeEnum : int
        {
            INCLUSION_EXCLUSION = 0, // Polygon is mix between inclusion and exclusion mode.
            INCLUSION_ONLY = 1, // Polygon is inclusion only (active field).
        }

        protected static Dictionary<RegionAction, string> m_colors = new Dictionary<RegionAction, string>()
        {
            { RegionAction.ACTION_EX, "33FF0000"}, { RegionAction.ACTION_IN, "3300FF00" }, { RegionAction.ACTION_OFF, "33000000"}
        };
        protected static Dictionary<RegionAction, ModeDescriptor> m_modesDict = new Dictionary<RegionAction, ModeDescriptor>()
        {
            { RegionAction.ACTION_EX, new ModeDescriptor(tr("Low"),"low") }, { RegionAction.ACTION_IN, new ModeDescriptor(tr("High"), "high") }, { RegionAction.ACTION_OFF, new ModeDescriptor(tr("Off"), string.Empty) }
        };
        protected static Dictionary<RegionAction, ModeDescriptor> m_modesDictIncOnly = new Dictionary<RegionAction, ModeDescriptor>()
        {
            { RegionAction.ACTION_OFF, new ModeDescriptor(tr("Off"),"off") }, { RegionAction.ACTION_IN, new ModeDescriptor(tr("Active"), "active") }
        };

        private Dictionary<RegionAction, ModeDescriptor> modesDisct
        {
            get
            {
                if (allowedMode == AllowedModeEnum.INCLUSION_ONLY)
                    return m_modesDictIncOnly;
                else
                    return m_modesDict;
            }
        }

        public override PolygonEditor.Mode Mode => PolygonEditor.Mode.ExposurePriority;
        public override IEnumerable<KeyValuePair<uint, ModeDescriptor>> Modes => modesDisct.Select(kvp => new KeyValuePair<uint, ModeDescriptor>((uint)kvp.Key, kvp.Value));
        public override string SupportedModes => "PolygonMode";
        public override byte MaxNodes
        {
            get
            {
                if (m_maxNodes == 2) // Convert rectangle to 4 node polygon to have proper visual reprepsentation.
                    return 4;
                else
                    return m_maxNodes;
            }
        }

        protected AllowedModeEnum allowedMode { get; set; }

        private static byte[] s_empty = new byte[4];

        private string ModesList
        {
            get
            {
                StringBuilder buff = new StringBuilder();
                bool first = true;
                foreach (var kvp in modesDisct)
                {
                    if (!first)
                        buff.Append('|');
                    first = false;
                    buff.Append((uint)kvp.Key);
                    buff.Append('=');
                    buff.Append(kvp.Value.GUIName);
                }
                return buff.ToString();
            }
        }

        protected override void Resp(string id, object val, ValueOptions vo)
        {
            if (vo.Error)
                ++m_error;
            else if (!vo.IsReadOperation)
            {
                // Only the first 14 characters of each format string are compared, so the "{0}"
                // placeholder and the sub-function digits that follow it never take part in the
                // match.
                if (id.StartsWith(@"bicom:000405B1{0}al".Substring(0, 14)) || id.StartsWith(@"bicom:000405B2{0}al".Substring(0, 14)))
                    ++m_finished;
            }
            else
            {
                var value = val as byte[];
                if (value == null || value.Length < 4)
                {
                    ++m_error;
                    CheckIO();
                    return;
                }
                if (id.StartsWith(string.Format(@"bicom:000405B3{0}al", "01")))
                {
                    /*---------------------
                    Capabilities
                    ---------------------
                    27 30 34 30 35 42 33 raw: 
                    2588           volatile-byte-member: name: EXPP_FSMInfo, encode: AddrType
                        0 35 6: cmdid ID: EXPP_FSMInfo Min: 0 Max: 0
                        6 34 4: FLG_Reserved SubId: 0
                        10 33 1: FLG_0x3 SubId: 0
                        11 30 1: FLG_SubIdFmt Description: SubId for all structures: 0:normal, 1:Long
                        12 30 1: FLG_IdFmt Description: cmdId for all structures: 0:normal, 1:Long
                    2589           byte-member: C EXPP_FSMInfo
                      8 30 8: FSMExposureMode: decimal Min: 0 Max 99 (Priority exposure modes supported by Camera FSM)
                    2590         end
                    2591         volatile-byte-member: name: EXPP_MaxPolyInfo, encode: AddrType
                    2592           byte-member: C EXPP_MaxPolyInfo
                      0 30 8: CMD_ExpPolygonMaxCount: decimal Min: 0 Max 255 (Max priority polygon count)
                      8 30 8: CMD_ExpPolygonMaxNodes: decimal Min: 0 Max 255 (Max polygon node count)
                    ---------------------
                    ---------------------
                    Volatile byte command structure with  positions and sizes in bits. Format: start_address type byte_size - name description
                    ---------------------
                    0	35 6	cmdid = BI_SB_ExposurePriorityPolygonsInfo Prepended by constant out side this command structure
                    6	34 4	Reserved, must be zero!
                    10	33 1	0x3	Needed to complete assembling 'sub id' on 16 bit
                    11	30 1	SubIdFmt	SubId for all structures (0=Normal/8Bit - 1=Long/16Bit)
                    12	30 1	IdFmt	cmdId for all structures (0=Normal/8Bit - 1=Long/16Bit)
                    13	35 3	ID = BI_SB_ExposurePriorityPolygonsInfo Prepended by constant out side this command structure
                    16	30 8	AllowedMethods: enum {0=InclusionAndExclusion, 1=InclusionOnly}. So 0 mean OFF, Low/exclude and High/include. And 1 mean OFF and High/include only.
                    24	30 8	Maximum polygon count supported by camera
                    32	30 8	Maximum polygon node count supported by camera
                    ---------------------*/
                    ++m_finished;
                    // value[3] holds the maximum node count and value[2] the maximum polygon
                    // count. Both are read as single bytes, so each lies in the range 0 to 255.
                    m_maxNodes = value[3];
                    m_maxPolyCount = value[2];
                    if (m_maxNodes == 2)
                        m_rectMode = true; // This is indicator that original unit is 2 node rectangle. Required to convert it to 4 node polygon.
                    // value[1] is cast straight to the enum with no range check. A byte other than
                    // 0 or 1 matches neither named mode, so modesDisct falls back to the
                    // low/high/off set.
                    allowedMode = (AllowedModeEnum)value[1];
                    byte[] req = new byte[24];
                    // One polygon read is queued for each possible slot. When the count is zero,
                    // nothing is sent and m_toDo keeps its value of 1.
                    m_toDo += m_maxPolyCount;
                    for (byte i = 0; i < m_maxPolyCount; ++i)
                    {
                        // Only byte 3 of the 24-byte request changes. It selects the polygon slot,
                        // 0 through m_maxPolyCount - 1.
                        req[3] = i;
                        m_device.ReadBiComValue(string.Format(@"bicom:000405B1{0}al", "01"), req, ByteOrder.BigEndian, GetValueOptions());
                    }
                }
                if (id.StartsWith(string.Format(@"bicom:000405B1{0}al", "01")))
                {
                    /*---------------------
                    Polygon
                    ---------------------
                    Polygon get, responses on a '000405B1al' request
                    26 30 35 30 34 30 35 42 31 62 6C 00 00 00 00 83 85 16 1B 1B EB 80 83 82 75 83 09 27 5B 8D 3A 30 E0 00 00 00 00 00 00 00 00 00 00 00 00 [30 30]    raw: 
                    2587           volatile-byte-member: name: CMP_PolygonGet, encode: CSFunction, argument: CMP_MaskPayloadEncode string
                        0 35 6: cmdid ID: CMP_PolygonGet Min: 0 Max: 0
                        6 34 4: FLG_Reserved SubId: 1
                        10 33 1: FLG_0x3 SubId: 1
                        11 30 1: FLG_SubIdFmt Description: SubId for all structures: 0:normal, 1:Long
                        12 30 1: FLG_IdFmt Description: cmdId for all structures: 0:normal, 1:Long
                        13 35 3: CMD_LongId ID: 1
                        16 30 4: CMD_padding7 decimal Min: 4 Max 4
                        20 30 4: CMD_padding8 decimal Min: 4 Max 4
                        24 30 8: CMD_PolygonId decimal Min: 0 Max 15
                      0 30 8: CMD_PolygonCount: decimal Min: 0 Max 15
                      8 30 8: PayloadSize: decimal Min: 0 Max 255
                      16 30 1: CMD_PayloadEnum: 1
                    2589           byte-user-member-data: type: iPacketPolygon32, element: P
                      0 30 8: Count: decimal Min: 1 Max 8
                      8 30 8: Reserved: decimal Min: 0 Max 0
                      16 30 8: PolygonId: decimal Min: 0 Max 15
                      24 30 8: Reserved1: decimal Min: 0 Max 0
                      32 [userdefined]: Reserved4: userdefined left: 32
                    2590           byte-user-member-data: type: iPacket64YX, element: N
                      32 [userdefined]: Y: userdefined left: 32
                      48 [userdefined]: X: userdefined left: 16
                    2591         end
                    2592        0A: end-cs
                    2593        0A: cs
                    2594          byte-member: name: bytes, associated-data: Volatile
                    ---------------------
                    ---------------------
                    Volatile byte command structure with  positions and sizes in bits. Format: start_address type byte_size - name description
                    ---------------------
                    0	30	8	PolygonCount	How many polygons are copied to the destination camera.
                    8	30	8	PayloadSize	Complete size of the Payload (always 98)
                    16	30	8	PayloadEnum	What information is the payload (always 1 for PolygonInfo)
                    24	30	8	PolygonId	The ID of the polygon
                    32	30	8	Count	The number of nodes in the polygon
                    40	..	32	Nodes	.The X/Y coordinates of the node
                    48	..
                    ---------------------*/
                    ++m_finished;
                    int start = 0;
                    var poly = CreatePolygon(value, ref start);
                    // CreatePolygon may return null when the payload is too short for its node
                    // count. In that case poly.Id is dereferenced on a null reference.
                    m_editor[poly.Id] = poly;
                    // This is true only after the capability reply and every polygon reply have
                    // arrived. For example, with 4 slots m_toDo is 1 + 4 = 5, so the mode reads
                    // start after the fifth reply.
                    if (m_finished == m_toDo) // plus count of polypons.
                    {
                        // Mode reads go out only once all polygons are stored, so that the mode
                        // handler below can find each polygon by id in m_editor.
                        m_toDo += m_maxPolyCount;
                        // send request for polygon values
                        byte[] req = new byte[] { 0, 0, 0, 0 };
                        for (byte i = 0; i < m_maxPolyCount; ++i)
                        {
                            req[3] = i;
                            m_device.ReadBiComValue(string.Format(@"bicom:000405B2{0}al", "01"), req, ByteOrder.BigEndian, GetValueOptions());
                        }
                    }
                }
                if (id.StartsWith(string.Format(@"bicom:000405B2{0}al", "01")))
                {
                    /*---------------------
                    Mode
                    ---------------------
                    Polygon mode get, responses on '000405B2al' request
                    22 30 35 30 34 30 35 42 32 62 6C 00 00 00 00 83 86 91 92 33 [30] 00 09 27 5B 8D 3A 30       raw: 
                    2587           volatile-byte-member: name: CMP_ModeGet, encode: CSFunction, argument: CMP_ModeUserExpPriPayloadEncode string
                        0 35 6: cmdid ID: CMP_ModeGet Min: 0 Max: 0
                        6 34 4: FLG_Reserved SubId: 2
                        10 33 1: FLG_0x3 SubId: 2
                        11 30 1: FLG_SubIdFmt Description: SubId for all structures: 0:normal, 1:Long
                        12 30 1: FLG_IdFmt Description: cmdId for all structures: 0:normal, 1:Long
                        13 35 3: CMD_LongId ID: 2
                        16 30 4: CMD_padding7 decimal Min: 4 Max 4
                        20 30 4: CMD_padding8 decimal Min: 4 Max 4
                        24 30 8: CMD_ModeId decimal Min: 0 Max 15
                      0 30 8: CMD_UserCount: decimal Min: 0 Max 15
                      8 30 8: CMD_PayloadLength: decimal Min: 0 Max 255
                      16 30 1: CMD_PayloadEnum: 33
                      24 30 1: CMD_LensStabEnum: camera enum (0:off 1:On)
                    2589           byte-user-member: name: bytes, associated-data: Volatile
                    ---------------------
                    ---------------------
                    Volatile byte command structure with  positions and sizes in bits. Format: start_address type byte_size - name description
                    ---------------------
                    0	30	8	PolygonId	The polygon in question
                    8	30	8	UserSize	The number of actions
                    16	30	8	PayloadSize	Complete size of the Payload (38 (2+(5*4)+2) - User Size * 4 + 
                                              36)
                    24	30	1	PayloadEnum	What information do we have here (always 33)
                    25	30	1	unused	
                    26	30	8	UserRectEnum	Rect mode (0=Normal/6 point, 1=Rectangle/2 point)
                    32	30	8	UserCount	Polygon point count 2,4,8
                    40	30	8	_Actions.Action:int	One of three actions with the user point using mask
                    48	30	8	_Actions.PolygonId:int	Point Id 0-7 for Normal and 0-1 for Rect
                    ---------------------*/
                    ++m_finished;
                    // Byte 3 of the mode reply is the polygon id. It is matched against polygons
                    // already stored by the polygon replies.
                    byte id2 = value[3];
                    if (m_editor.ContainsKey(id2))
                    {
                        if (m_editor[id2] != null)
                        {
                            // Only a zero mode byte changes anything here.
                            // The polygon is then shown as off (99) with the off colour. Every
                            // other mode byte keeps the mode that CreatePolygon derived from the
                            // polygon payload.
                            if (value[2] == 0)
                            {
                                m_editor[id2].Properties[@"PolygonMode"] = 99.ToString();
                                m_editor[id2].Properties[@"PolygonColor"] = m_colors[RegionAction.ACTION_OFF];
                            }
                        }
                    }
                }
            }
            // Every path that does not return early ends here, whether the reply was an error, a
            // write acknowledgement or a read, so progress is checked after each reply.
            CheckIO();
        }
        public override object GetProperty(string name)
        {
            switch (name)
            {
                case @"ExposurePriorityModes":
                    return ModesList;
                case @"Multipolygon":
                    // The editor is told that multiple polygons are allowed only when the camera
                    // reports more than one slot.
                    return (m_maxPolyCount > 1).ToString();
                default:
                    return base.GetProperty(name);
            }
        }

        protected override void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            var poly = sender as Polygon;
            if (poly == null)
                return;
            if (args.PropertyName != @"PolygonMode")
                return;
            RegionAction action;
            // The mode is stored as a decimal string such as "0", "1" or "99". Enum.TryParse also
            // accepts names and undefined numbers, and an undefined value would not be found in
            // m_colors.
            if (Enum.TryParse<RegionAction>(poly.Properties[@"PolygonMode"], out action))
                poly.Properties[@"PolygonColor"] = m_colors[action];
        }

        protected override Polygon CreatePolygon(byte[] payload, ref int start)
        {
            Polygon polygon = null;
            if (payload == null || payload.Length < 4)
                return polygon;
            // payload[1] is the node count, and each node takes 4 bytes after a 4-byte header. For
            // example, 2 nodes need at least 2 * 4 + 4 = 12 bytes.
            if (payload.Length < payload[1] * 4 + 4)
                return polygon;
            List<VertexUShort> vertexes = new List<VertexUShort>();
            int i = 4; // skip 4 header bytes.
            RegionAction mode;
            for (int j = 0; j < payload[1]; ++j)
            {
                // Each node is stored with Y first and X second, each taking 2 bytes.
                ushort y = Utils.ToUInt16(payload, i);
                ushort x = Utils.ToUInt16(payload, i + 2);
                vertexes.Add(new VertexUShort(x, y));
                i = i + 4;
            }

            i = 4;
            // The two stored corners are opposite corners. The four-point order (x1,y1), (x1,y2),
            // (x2,y2), (x2,y1) puts them at indexes 0 and 2, which ToByteArray relies on when it
            // converts back.
            if (vertexes.Count == 2 && m_maxNodes == 2) // Convert rectangle to 4 node polygon to have proper visual reprepsentation.
            {
                List<VertexUShort> temp = new List<VertexUShort>();
                temp.Add(vertexes.First());
                temp.Add(new VertexUShort(vertexes.First().X, vertexes.Last().Y));
                temp.Add(vertexes.Last());
                temp.Add(new VertexUShort(vertexes.Last().X, vertexes.First().Y));
                vertexes = temp;
            }
            polygon = new Polygon(payload[3], vertexes, false);
            // If parsing fails, mode stays at its default of ACTION_EX (0), so the polygon is
            // shown as low.
            Enum.TryParse<RegionAction>(payload[2].ToString(), out mode);
            polygon.Properties[@"PolygonMode"] = ((uint)mode).ToString();
            // m_colors has entries only for 0, 1 and 0x63. Any other defined-by-number mode byte
            // makes this indexer throw.
            polygon.Properties[@"PolygonColor"] = m_colors[mode];
            polygon.PropertyChanged += OnPropertyChanged;
            return polygon;
        }
        protected override byte[] ToByteArray(Polygon polygon)
        {
            List<VertexUShort> temp = new List<VertexUShort>(polygon.Vertices);
            // Indexes 0 and 2 are the opposite corners produced by CreatePolygon's rectangle
            // expansion.
            if (m_maxNodes == 2 && temp.Count == 4) // Convert polygon to rectangle for devices that supports rectangle mode
                temp = new List<VertexUShort>() { temp[0], temp[2] };
            // The payload is 24 bytes: a 4-byte header and room for 5 nodes of 4 bytes each (4 + 5
            // * 4 = 24).
            var payload = new byte[24];
            int i = 4;
            payload[1] = (byte)temp.Count();
            // The default mode byte depends on allowedMode. Only ACTION_IN forces it to 1; low and
            // off keep the default value.
            payload[2] = allowedMode == AllowedModeEnum.INCLUSION_ONLY ? (byte)1 : (byte)0;
            string modeStr;
            if (polygon.Properties.TryGetValue(@"PolygonMode", out modeStr)) // This is apply user set
            {
                RegionAction mode;
                Enum.TryParse<RegionAction>(modeStr, out mode);
                if (mode == RegionAction.ACTION_IN)
                    payload[2] = 1;
            }

            payload[3] = polygon.Id;
            foreach (var vertex in temp)
            {
                Buffer.BlockCopy(vertex.ByteArrayValueYX, 0, payload, i, 4);
                i = i + 4;
            }
            // Unused node slots up to 5 are zero-filled. This only matters for node counts below
            // 5, because the byte[24] array already starts zeroed.
            for (int j = 0; j < 5 - temp.Count(); ++j)
            {
                Buffer.BlockCopy(s_empty, 0, payload, i, 4);
                i = i + 4;
            }
            return payload;
        }
        public override void Load(IDevice device, ushort cameraline, Callback loaded, PolygonEditor editor)
        {
            if (device == null || editor == null)
                throw new ArgumentNullException();
            finished = loaded;
            camera = cameraline;
            m_device = device;
            m_editor = editor;
            // This is set to 1 for the single capability read. Further reads raise the count as
            // replies arrive.
            m_toDo = 1;

            device.ReadBiComValue(string.Format(@"bicom:000405B3{0}al", "01"), GetValueOptions());
        }
        public override void Add(byte id, List<VertexUShort> veritices, PolygonEditor editor)
        {
            Polygon poly = new Polygon(id, veritices, RectMode);
            // A new region starts as off with the off colour, and it is hooked so that later mode
            // changes update its colour.
            poly.Properties[@"PolygonMode"] = ((uint)RegionAction.ACTION_OFF).ToString();
            poly.Properties[@"PolygonColor"] = m_colors[RegionAction.ACTION_OFF];
            poly.PropertyChanged += OnPropertyChanged;
            editor[id] = poly;
        }

        public override void Save(IDevice device, ushort cameraLine, Callback saved, PolygonEditor editor)
        {
            if (device == null || editor == null)
                throw new ArgumentNullException();

            finished = saved;
            camera = cameraLine;
            // Each polygon sends two writes, a polygon write and a mode write, so each one expects
            // two acknowledgements.
            m_toDo = m_editor.Count * 2;
            // Polygons are looked up by index i as an id. This assumes the ids run from 0 to Count
            // - 1 without gaps. The stored m_editor is used here, not the editor argument.
            for (byte i = 0; i < m_editor.Count; ++i)
            {
                var data = ToByteArray(m_editor[i]);
                byte mode = 0;
                RegionAction action;
                if (m_editor[i].Properties.ContainsKey(@"PolygonMode") && Enum.TryParse<RegionAction>(m_editor[i].Properties[@"PolygonMode"], out action) && action != RegionAction.ACTION_OFF)
                    mode = 1;
                // The mode request carries the mode in byte 2 and the polygon id in byte 3, the
                // same layout as in the mode reply.
                byte[] req = new byte[] { 0, 0, mode, i };
                device.WriteBiComValue(string.Format(@"bicom:000405B1{0}al", "02"), data, GetValueOptions());
                device.WriteBiComValue(string.Format(@"bicom:000405B2{0}al", "02"), req, GetValueOptions());
            }
        }
    }
}
