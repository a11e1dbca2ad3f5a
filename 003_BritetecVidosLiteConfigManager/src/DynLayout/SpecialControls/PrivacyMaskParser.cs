/*
 * Loads, edits and saves a camera's privacy masks over RCP+ for a polygon editor. Load requests
 * only the mask options. Resp handles each reply: the options reply sets the rectangle,
 * vertex-count, convex and single-selection limits and may request the common mask list and dome
 * positions, which are then parsed into polygons, a colour tag, a dome config tag and a blur
 * level. GetProperty and SetProperty expose and change that state as strings. Save serialises the
 * colour, polygons, dome config and blur level into one buffer in that order, while m_toDo and
 * m_finished count pending and answered requests.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Byte;
using Britetec;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class PrivacyMaskParser : PolygonParser
    {
        /// <summary>
        /// Attached as the ValueOptions tag. When ignoreError is set, Resp turns an error reply
        /// into a success and takes the read flag from isRead, so the reply is counted as the
        /// matching kind of request.
        /// </summary>
        public class RequestHelper
        {
            public bool ignoreError;
            public bool isRead = true;
        }

        /// <summary>
        /// Keys of the colour choice string built by GetProperty and accepted by SetProperty; the
        /// three hex keys double as the colour values they name.
        /// </summary>
        public const string CustomColorKey = "Custom";
        public const string PixelizedColorKey = "Pixelized";
        public const string BlurredColorCPP13Key = "BlurredCPP13";
        public const string BlurredColorCPP14Key = "BlurredCPP14";

        private const string OffColorKey = "Off";
        private const string AutoColorKey = "Auto";
        private const string BlackColorKey = "#000000";
        private const string GrayColorKey = "#808080";
        private const string WhiteColorKey = "#FFFFFF";


        /// <summary>
        /// Editor colour strings given to enabled and disabled masks.
        /// </summary>
        private const string colorActive = "7E00FF00";
        private const string colorInactive = "7E000000";

        /// <summary>
        /// Colour tag from the last common reply, or created on the first colour change; null means
        /// the device sent no colour tag and no colour was set.
        /// </summary>
        private PrivMaskColor colorConfig = null;
        private System.Drawing.Color GuiColor = System.Drawing.Color.Empty;


        /// <summary>
        /// Tag ids of a polygon mask record; ToByteArray writes the dome id when the options report
        /// RcpDomeSupport and the fixed id otherwise.
        /// </summary>
        public static ushort TAG_FIXED_CAMERA = 0x0001;
        public static ushort TAG_DOME_CAMERA = 0x0002;

        /// <summary>
        /// Tag id of the 5-byte blur record: a 16-bit length of 5, the 16-bit tag, then one level
        /// byte.
        /// </summary>
        public static ushort TAG_BLUR = 0x0005;


        /// <summary>
        /// Written into the reserved byte and the reserved 32-bit field of each polygon record;
        /// CreatePolygon rejects any record whose 32-bit field differs from m_reserverd2.
        /// </summary>
        private static byte m_reserverd1 = 0x00;
        private static uint m_reserverd2 = 0x00000000;

        /// <summary>
        /// Modes 0 and 1 stand for disabled and enabled; ModeToUint and ModeFromUint convert
        /// between these numbers and the PolygonEnabled bool strings.
        /// </summary>
        protected static Dictionary<uint, ModeDescriptor> m_modes = new Dictionary<uint, ModeDescriptor> {
        { 0, new ModeDescriptor(tr("disabled"), string.Empty) },
        { 1, new ModeDescriptor(tr("enabled"), "active") }
        };

        private ConfPrivMskOptions m_opts = null;
        private ConfPrivMskDomePos m_domePos = null;
        private ConfPrivMskDomeConfig m_domeConfig = null;

        /// <summary>
        /// The mask the dome was last moved to, and whether a move was sent; PTZNeeded uses both to
        /// avoid repeating the move for the same selection.
        /// </summary>
        private byte m_lastPolygon = 0;
        private bool m_domeMoved = false;

        private static string ColorOff = tr("Off");
        private static string ColorAuto = tr("Auto");

        public static string tr(string text)
        {
            return Translator.Translate("PolygonEditor", text);
        }

        public PrivacyMaskParser()
        {
            // Any text that does not parse as true, null included, becomes "0".
            ModeToUint = val =>
            {
                bool enabled = false;
                bool.TryParse(val, out enabled);
                return (enabled) ? "1" : "0";
            };
            // Any nonzero number gives true, and text that is not a number gives false.
            ModeFromUint = val =>
            {
                uint x = 0;
                uint.TryParse(val, out x);
                return (x != 0) ? bool.TrueString : bool.FalseString;
            };
        }

        public override PolygonEditor.Mode Mode
        {
            get
            {
                return PolygonEditor.Mode.PrivacyMask;
            }
        }

        public override IEnumerable<KeyValuePair<uint, ModeDescriptor>> Modes
        {
            get
            {
                return m_modes;
            }
        }

        public override string SupportedModes
        {
            get
            {
                return "PolygonEnabled";
            }
        }

        /// <summary>
        /// Keeps the display colour in step with the enabled flag whenever PolygonEnabled changes
        /// on a polygon.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            Polygon polygon = sender as Polygon;
            if (polygon == null || args.PropertyName != "PolygonEnabled")
            {
                return;
            }
            bool isEnabled = false;
            bool.TryParse(polygon.Properties["PolygonEnabled"], out isEnabled);
            polygon.Properties["PolygonColor"] = (isEnabled) ? colorActive : colorInactive;
        }

        /// <summary>
        /// Also clears the dome-move tracking, so the next selection moves the dome again.
        /// </summary>
        public void Reset()
        {
            base.Reset();
            m_convexOnly = false;
            m_lastPolygon = 0;
            m_domeMoved = false;
        }

        public class PMProperties
        {
            public const string Colors = "MaskColors";
            public const string Color = "MaskColor";
            public const string PatternColorRGB = "PatternColorRGB";
            public const string BlurPixelizationLevel = "BlurPixelizationLevel";
            public const string DisableMasks = "DisableMasks";
            public const string IVABehindMask = "IVABehindMask";
            public const string Enlargement = "MaskEnlargement";
            public const string ColorSupport = "ColorSupport";
            public const string RcpDomeSupport = "RcpDomeSupport";
            public const string RcpDomeZoomThresholdSupport = "ZoomThresholdSupport";
            public const string NrPrivMskLines = "PrivacyMaskNrLines";
            public const string DomePrivMaskEnlargementSupport = "EnlargementSupport";
            public const string IVABehindPrivMaskSupport = "IVABehindSupport";
            public const string BiComMasks = "BiComMasks";
        }

        /// <summary>
        /// Counts errors and answers, then dispatches read replies by command id. The options reply
        /// must come first, because it decides which further reads are issued and whether the
        /// common reply keeps dome config tags.
        /// </summary>
        protected override void Resp(string id, object val, ValueOptions vo)
        {
            var requestHelper = vo.Tag as RequestHelper;
            if (requestHelper is object
                && requestHelper.ignoreError
                && vo.Error)
            {
                // Turns the ignored error into a success, so it is counted below as a finished
                // request of the kind given by isRead.
                vo.Status = 0;
                vo.IsReadOperation = requestHelper.isRead;
                vo.ErrorMessage = null;
            }

            if (vo.Error)
            {
                m_error++;
            }

            else if (vo.IsReadOperation == false)
            {
                // Write replies are only counted as finished; their contents are not inspected.
                if (RcppUtil.IsEqualTag(id, RcppCmdCodes.c_servPrivMaskCommonWrite) || RcppUtil.IsEqualTag(id, RcppCmdCodes.c_servPrivMaskActionWrite))
                {
                    m_finished++;
                }
            }

            else
            {
                byte[] value = (byte[])val;

                // get messages
                if (RcppUtil.IsEqualTag(id, RcppCmdCodes.c_servPrivMaskOptions))
                {
                    m_finished++;

                    m_opts = new ConfPrivMskOptions(value);
                    // Dome support switches on single selection and convex-only masks, and missing
                    // polygon support forces rectangle mode.
                    m_singleSelectionMode = m_opts.RcpDomeSupport;
                    m_rectMode = !m_opts.PolygonSupport;
                    // MaxNrOfVertices is read from one byte, so the cast keeps its value.
                    m_maxNodes = (byte)m_opts.MaxNrOfVertices;
                    m_maxPolyCount = m_opts.MaxNrOfPrivMasks;
                    m_convexOnly = m_opts.RcpDomeSupport;

                    // Devices limited to legacy BiCom dome commands get no further reads, so
                    // m_toDo stays 1 and only the options reply is awaited.
                    if (m_opts.OnlyLegacyDomeCmdSupportViaBicom == false)
                    {
                        m_toDo++;
                        m_device.ReadDeviceValue(RcppCmdCodes.c_servPrivMaskCommon, camera, GetValueOptions(null));

                        // Dome positions are read only when dome support is reported and
                        // SWVersionInt is below 1904. Each extra read raises m_toDo before it is
                        // issued, so CheckIO counts it as pending.
                        if (m_opts.RcpDomeSupport && m_device.SWVersionInt < 1904)
                        {
                            m_toDo++;
                            m_device.ReadDeviceValue(RcppCmdCodes.c_servPrivMaskAction, camera, GetValueOptions(null));
                        }
                    }
                }

                if (RcppUtil.IsEqualTag(id, RcppCmdCodes.c_servPrivMaskCommon))
                {
                    m_finished++;

                    // A short or missing payload still counts as answered and leaves the editor
                    // untouched.
                    if (value == null || value.Length < 4)
                    {
                        CheckIO();
                        return;
                    }

                    int pos = 0;
                    // Existing polygons are dropped, so the device's list replaces them.
                    m_editor.Clear();

                    // Walks length-prefixed records; a header with a length below 4, or one that
                    // runs past the end, stops the walk and keeps what was parsed so far. Example:
                    // an 8-byte colour tag followed by a 3-vertex polygon of 3*4+12 = 24 bytes
                    // spans 32 bytes, with pos going 0, 8, 32.
                    while (pos + 4 <= value.Length)
                    {
                        UInt16 len = Utils.ToUInt16(value, pos);
                        if (len < 4 || pos + len > value.Length)
                        {
                            break;
                        }

                        UInt16 tag = Utils.ToUInt16(value, pos + 2);
                        if (tag == 0)
                        {
                            int prev = pos;
                            this.colorConfig = new PrivMaskColor(value, ref pos);
                            // PrivMaskColor advances pos only when the header matches length 8;
                            // otherwise the record is skipped by its own length.
                            if (pos == prev)
                            {
                                pos += len;
                            }
                        }
                        else if (tag == TAG_FIXED_CAMERA || tag == TAG_DOME_CAMERA)
                        {
                            // CreatePolygon advances pos past the record even when it throws, so a
                            // malformed polygon is skipped and the walk goes on.
                            try
                            {
                                Polygon polygon = CreatePolygon(value, ref pos);
                                m_editor.Add(polygon.Id, polygon);
                            }
                            catch (InvalidOperationException)
                            {
                            }
                        }
                        else if (m_opts != null && m_opts.RcpDomeSupport && tag == ConfPrivMskDomeConfig.TAG)
                        {
                            // reading ConfigTags length first before any copying occurs
                            if (len >= ConfPrivMskDomeConfig.TagLength)
                            {
                                // Kept only for dome-capable devices, and copied with its full
                                // length. A record shorter than the fixed tag length is skipped
                                // and leaves any earlier config in place.
                                byte[] dpcfgtg = new byte[len]; // dome privacy mask config tag
                                Array.Copy(value, pos, dpcfgtg, 0, len);

                                m_domeConfig = new ConfPrivMskDomeConfig(dpcfgtg);
                            }
                            pos += len;
                        }
                        else if (tag == TAG_BLUR)
                        {
                            // The level is the record's fifth byte; a shorter record leaves the
                            // previous level unchanged.
                            if (len >= 5)
                            {
                                m_blurPixLevel = value[pos + 4];
                            }

                            pos += len;
                        }
                        else pos += len;
                    }
                }

                if (RcppUtil.IsEqualTag(id, RcppCmdCodes.c_servPrivMaskAction))
                {
                    m_finished++;

                    if (value == null || value.Length < 4)
                    {
                        CheckIO();
                        return;
                    }

                    // Replaces any earlier dome position data with the tags parsed from this
                    // reply.
                    m_domePos = new ConfPrivMskDomePos(value);
                }
            }

            // Every path through Resp, the early returns included, calls CheckIO once per reply.
            CheckIO();
        }


        /// <summary>
        /// Returns 1 only when the property exists and equals bool.TrueString exactly; a missing
        /// property or any other text gives 0.
        /// </summary>
        private byte GetBoolPropAsByte(Polygon polygon, string prop)
        {
            string value = string.Empty;
            return (byte)((!polygon.Properties.TryGetValue(prop, out value) || value != bool.TrueString) ? 0 : 1);
        }

        /// <summary>
        /// Lays out one polygon record: length, tag, enabled flag, id, vertex count, the reserved
        /// or zoom-threshold byte, the 32-bit reserved field, then 4 bytes per vertex. Example: 4
        /// vertices give 4*4+12 = 28 bytes. Save sizes its buffer with the same formula.
        /// </summary>
        protected override byte[] ToByteArray(Polygon polygon)
        {
            ushort length = (ushort)(polygon.Vertices.Count * 4 + 12);
            byte[] array = new byte[length];
            int offset = 0;

            // Reversing GetBytes writes the high byte first on little-endian hosts.
            Buffer.BlockCopy(BitConverter.GetBytes(length).Reverse().ToArray(), 0, array, offset, 2);
            offset += 2;

            Buffer.BlockCopy(BitConverter.GetBytes((m_opts != null && m_opts.RcpDomeSupport) ? TAG_DOME_CAMERA : TAG_FIXED_CAMERA).Reverse().ToArray(), 0, array, offset, 2);
            offset += 2;

            Buffer.SetByte(array, offset++, GetBoolPropAsByte(polygon, "PolygonEnabled"));
            Buffer.SetByte(array, offset++, polygon.Id);
            Buffer.SetByte(array, offset++, (byte)polygon.Vertices.Count);

            byte value = m_reserverd1;
            // Dome devices use the reserved byte for the zoom-threshold flag.
            if (m_opts != null && m_opts.RcpDomeSupport)
            {
                value = GetBoolPropAsByte(polygon, "PolygonZoomThreshold");
            }

            Buffer.SetByte(array, offset++, value);

            Buffer.BlockCopy(BitConverter.GetBytes(m_reserverd2).Reverse().ToArray(), 0, array, offset, 4);
            offset += 4;

            foreach (var item in polygon.Vertices)
            {
                Buffer.BlockCopy(item.ByteArrayValue, 0, array, offset, 4);
                offset += 4;
            }

            return array;
        }

        /// <summary>
        /// Parses one polygon record at start and advances start by the record's length on every
        /// path, whether it returns or throws InvalidOperationException; callers catch that
        /// exception to skip the record.
        /// </summary>
        protected override Polygon CreatePolygon(byte[] arr, ref int start)
        {
            int offset = start;
            int length = (int)Utils.ToUInt16(arr, offset);
            offset += 2;

            ushort tag = Utils.ToUInt16(arr, offset);

            // The tag and the bounds are checked before any field is read, and each rejection
            // still moves start past the record.
            if (tag != TAG_FIXED_CAMERA && tag != TAG_DOME_CAMERA)
            {
                start += length;
                throw new InvalidOperationException();
            }

            if (length < 12 || start + length > arr.Length)
            {
                start += length;
                throw new InvalidOperationException();
            }

            offset += 2;

            bool isEnabled = arr[offset++] == 1;
            byte polygonIndex = arr[offset++];
            byte points = arr[offset++];
            byte zoomThreshold = arr[offset++];


            if (m_reserverd2 != Utils.ToUInt32(arr, offset))
            {
                start += length;
                throw new InvalidOperationException();
            }

            offset += 4;

            // The vertex data must fit inside the record. Example: a length of 28 with 4 points
            // ends at start+12+16, which equals start+28.
            if (offset + points * 4 > start + length)
            {
                start += length;
                throw new InvalidOperationException();
            }

            var vertices = new List<VertexUShort>();

            for (int i = 0; i < points; i++)
            {
                vertices.Add(new VertexUShort(arr, ref offset));
            }

            // In rectangle mode, a 4-point record whose first edge is horizontal is reordered to
            // 0,3,2,1. This reverses the winding and keeps the first point.
            if (RectMode && vertices.Count == 4 && vertices[0].X != vertices[1].X && vertices[0].Y == vertices[1].Y)
            {
                vertices = new List<VertexUShort>
                {
                    vertices[0],
                    vertices[3],
                    vertices[2],
                    vertices[1]
                };
            }

            // Trailing bytes after the vertices make the record invalid.
            if (offset != start + length)
            {
                start += length;
                throw new InvalidOperationException();
            }

            start += length;

            var polygon = new Polygon(polygonIndex, vertices, RectMode);
            polygon.Properties["PolygonEnabled"] = ((isEnabled) ? bool.TrueString : bool.FalseString);
            polygon.Properties["PolygonColor"] = (isEnabled) ? colorActive : colorInactive;
            // Any nonzero zoom-threshold byte reads as true.
            polygon.Properties["PolygonZoomThreshold"] = (zoomThreshold == 0) ? bool.FalseString : bool.TrueString;
            // Subscribing keeps PolygonColor in step with later PolygonEnabled edits.
            polygon.PropertyChanged += OnPropertyChanged;
            return polygon;
        }

        /// <summary>
        /// Stores the device, camera line, callback and editor for the replies to come, then starts
        /// with the options read alone; Resp issues the other reads once the options arrive.
        /// </summary>
        public override void Load(IDevice device, ushort cameraline, Callback loaded, PolygonEditor editor)
        {
            if (device == null || editor == null)
            {
                throw new ArgumentNullException();
            }
            finished = loaded;
            camera = cameraline;
            m_device = device;
            m_editor = editor;

            // Unsubscribing first stops repeated Load calls from attaching the handler twice.
            m_editor.polygonSelectionChanged -= m_editor_polygonSelectionChanged;
            m_editor.polygonSelectionChanged += m_editor_polygonSelectionChanged;

            // A provisional value that the options reply replaces with RcpDomeSupport.
            m_convexOnly = device.IsPTZCamera;

            m_toDo = 1;
            device.ReadDeviceValue(RcppCmdCodes.c_servPrivMaskOptions, 0, GetValueOptions(null));
        }

        /// <summary>
        /// No move is needed when nothing is selected, or when the dome was already moved to the
        /// selected mask.
        /// </summary>
        private bool PTZNeeded()
        {
            if (m_editor.SelectedPolygonIndex == -1)
            {
                return false;
            }
            if (m_domeMoved && m_lastPolygon == m_editor.SelectedPolygonIndex)
            {
                return false;
            }

            return true;
        }

        private void m_editor_polygonSelectionChanged()
        {
            // Moves the dome to the newly selected mask's stored position as one counted pending
            // write. Errors on this write are ignored and counted as a finished write.
            if (SingleSelectionMode && m_opts != null && m_opts.RcpDomeSupport && PTZNeeded())
            {
                m_lastPolygon = (byte)m_editor.SelectedPolygonIndex;
                m_domeMoved = true;
                base.Reset();
                m_toDo++;

                ConfPrivMskDomePos pos = new ConfPrivMskDomePos(
                    tag: 0,
                    command: ConfPrivMskDomePosTag.COMMAND_moveDomeToDefinedPos,
                    maskid: (byte)m_editor.SelectedPolygonIndex);
                m_device.WriteDeviceValue(
                    RcppCmdCodes.c_servPrivMaskActionWrite,
                    camera,
                    pos.GetByteArray(),
                    GetValueOptions(new RequestHelper { ignoreError = true, isRead = false }));
            }
        }


        /// <summary>
        /// New masks start disabled with the inactive colour; the zoom-threshold flag is added only
        /// when the device supports it.
        /// </summary>
        public override void Add(byte id, List<VertexUShort> veritices, PolygonEditor editor)
        {
            Polygon polygon = new Polygon(id, veritices, RectMode);
            polygon.Properties["PolygonEnabled"] = bool.FalseString;
            polygon.Properties["PolygonColor"] = colorInactive;

            if (m_opts != null && m_opts.RcpDomeZoomThresholdSupport)
            {
                polygon.Properties["PolygonZoomThreshold"] = false.ToString();
            }

            polygon.PropertyChanged += OnPropertyChanged;
            editor[id] = polygon;
        }

        public override object GetProperty(string name)
        {
            switch (name)

            {
                case PMProperties.Colors:
                    // Builds key=label pairs joined by '|'. Off and Auto come first when
                    // supported, then black, gray, white and custom, then the mosaic and blur
                    // entries. Example with only auto colour support: Auto=<translated
                    // Auto>|#000000=Black|#808080=Gray|#FFFFFF=White|Custom=Custom.
                    StringBuilder sb = new StringBuilder();
                    if (m_opts is object)
                    {
                        if (m_opts.PrivacyMaskOffColorSupport)
                        {
                            sb.Append(string.Format("{0}={1}", OffColorKey, ColorOff));
                            sb.Append('|');
                        }
                        if (m_opts.AutoColorSupport)
                        {
                            sb.Append(string.Format("{0}={1}", AutoColorKey, ColorAuto));
                            sb.Append('|');
                        }
                    }

                    sb.Append(string.Format("{0}={1}", BlackColorKey, "Black"));
                    sb.Append('|');
                    sb.Append(string.Format("{0}={1}", GrayColorKey, "Gray"));
                    sb.Append('|');
                    sb.Append(string.Format("{0}={1}", WhiteColorKey, "White"));
                    sb.Append('|');
                    sb.Append(string.Format("{0}={1}", CustomColorKey, CustomColorKey));
                    if (m_opts is object)
                    {
                        if (m_opts.PixelizedColorSupport)
                        {
                            sb.Append('|');
                            sb.Append(string.Format("{0}={1}", PixelizedColorKey, "Mosaic"));
                        }
                        if (m_opts.BlurredCPP13)
                        {
                            sb.Append('|');
                            sb.Append(string.Format("{0}={1}", BlurredColorCPP13Key, "Blur"));
                        }
                        if (m_opts.BlurredCPP14)
                        {
                            sb.Append('|');
                            sb.Append(string.Format("{0}={1}", BlurredColorCPP14Key, "Blur"));
                        }
                    }
                    // Returns the StringBuilder itself rather than a string.
                    return sb;

                case PMProperties.Color:
                    // Without a colour tag the selection shows black.
                    if (this.colorConfig is null)
                    {
                        return BlackColorKey;
                    }

                    // Mode-based keys apply only under auto colour support; a mode that is neither
                    // listed here nor ConfigColor maps to Auto.
                    if (m_opts.AutoColorSupport)
                    {
                        if (this.colorConfig.ColorMode == (byte)PrivacyMaskColorMode.BlurredCPP13) return BlurredColorCPP13Key;
                        if (this.colorConfig.ColorMode == (byte)PrivacyMaskColorMode.BlurredCPP14) return BlurredColorCPP14Key;
                        if (this.colorConfig.ColorMode == (byte)PrivacyMaskColorMode.Pixelized) return PixelizedColorKey;
                        if (this.colorConfig.ColorMode == (byte)PrivacyMaskColorMode.Off) return OffColorKey;
                        if (this.colorConfig.ColorMode != (byte)PrivacyMaskColorMode.ConfigColor) return AutoColorKey;
                    }

                    // Otherwise the RGB value picks a preset only on an exact match, so red, green
                    // and blue of 0x80 give #808080; any other value is Custom.
                    string hexColor = string.Format("#{0}{1}{2}", this.colorConfig.Red.ToString("X2"), this.colorConfig.Green.ToString("X2"), this.colorConfig.Blue.ToString("X2"));
                    if (hexColor == BlackColorKey || hexColor == GrayColorKey || hexColor == WhiteColorKey)
                    {
                        return hexColor;
                    }
                    return CustomColorKey;

                case PMProperties.PatternColorRGB:
                    if (this.colorConfig is null)
                    {
                        return BlackColorKey;
                    }

                    // Non-colour modes show white as the pattern colour.
                    if (m_opts.AutoColorSupport && this.colorConfig.ColorMode != (byte)PrivacyMaskColorMode.ConfigColor)
                    {
                        return WhiteColorKey;
                    }

                    // Returned as a hex string prefixed with FF; for example, red 255 with green
                    // and blue 0 gives FFFF0000.
                    return string.Format("FF{0}{1}{2}", this.colorConfig.Red.ToString("X2"), this.colorConfig.Green.ToString("X2"), this.colorConfig.Blue.ToString("X2"));

                case PMProperties.BlurPixelizationLevel:
                    return m_blurPixLevel.ToString();

                case PMProperties.BiComMasks:
                    return (m_opts is object) ? m_opts.OnlyLegacyDomeCmdSupportViaBicom.ToString() : bool.FalseString;

                // The dome config flags read as false until a config tag is received or set.
                case PMProperties.DisableMasks:
                    return (m_domeConfig != null) ? m_domeConfig.DisableMasks.ToString() : bool.FalseString;

                case PMProperties.IVABehindMask:
                    return (m_domeConfig != null) ? m_domeConfig.IVABehindMask.ToString() : bool.FalseString;

                case PMProperties.Enlargement:
                    return (m_domeConfig != null) ? m_domeConfig.PrivMaskEnlargement.ToString() : bool.FalseString;

                case PMProperties.ColorSupport:
                    return (m_opts != null) ? m_opts.ColorSupport.ToString() : bool.FalseString;

                case PMProperties.RcpDomeSupport:
                    return (m_opts != null) ? m_opts.RcpDomeSupport.ToString() : bool.FalseString;

                case PMProperties.RcpDomeZoomThresholdSupport:
                    return (m_opts != null) ? m_opts.RcpDomeZoomThresholdSupport.ToString() : bool.FalseString;

                case PMProperties.DomePrivMaskEnlargementSupport:
                    return (m_opts != null) ? m_opts.DomePrivMaskEnlargementSupport.ToString() : bool.FalseString;

                case PMProperties.IVABehindPrivMaskSupport:
                    return (m_opts != null) ? m_opts.IVABehindPrivMaskSupport.ToString() : bool.FalseString;

                default:
                    return base.GetProperty(name);
            }
        }

        /// <summary>
        /// value is also parsed as a bool up front; the flag cases use that result, and text that
        /// does not parse gives false.
        /// </summary>
        public override void SetProperty(string name, string value)
        {
            bool boolValue;
            bool.TryParse(value, out boolValue);

            switch (name)
            {
                case PMProperties.Color:
                    // Setting a colour before any colour tag was read creates one, starting from
                    // black.
                    if (this.colorConfig is null)
                    {
                        this.colorConfig = new PrivMaskColor(System.Drawing.Color.Black);
                    }

                    // The special keys change only the mode and keep the stored RGB value.
                    if (value == OffColorKey)
                    {
                        this.colorConfig.ColorMode = (byte)PrivacyMaskColorMode.Off;
                        return;
                    }
                    if (value == AutoColorKey)
                    {
                        this.colorConfig.ColorMode = (byte)PrivacyMaskColorMode.Auto;
                        return;
                    }
                    if (value == PixelizedColorKey)
                    {
                        this.colorConfig.ColorMode = (byte)PrivacyMaskColorMode.Pixelized;
                        return;
                    }
                    if (value == BlurredColorCPP13Key)
                    {
                        this.colorConfig.ColorMode = (byte)PrivacyMaskColorMode.BlurredCPP13;
                        return;
                    }
                    if (value == BlurredColorCPP14Key)
                    {
                        this.colorConfig.ColorMode = (byte)PrivacyMaskColorMode.BlurredCPP14;
                        return;
                    }

                    // Eight-character values without '#' are taken as ARGB and lose their first
                    // two characters, so FF808080 becomes #808080 before conversion.
                    if (!value.StartsWith("#") && value.Length == 8)
                    {
                        value = "#" + value.Substring(2);
                    }

                    // Whatever colour FromHtml yields is stored as an explicitly configured
                    // colour.
                    var color = System.Drawing.ColorTranslator.FromHtml(value);

                    this.colorConfig.Red = color.R;
                    this.colorConfig.Green = color.G;
                    this.colorConfig.Blue = color.B;
                    this.colorConfig.ColorMode = (byte)PrivacyMaskColorMode.ConfigColor;

                    break;

                case PMProperties.DisableMasks:
                    // A missing dome config is created with its default header and all flags off,
                    // so a single setting needs no prior read.
                    if (m_domeConfig is null)
                    {
                        m_domeConfig = new ConfPrivMskDomeConfig();
                    }

                    m_domeConfig.DisableMasks = boolValue;

                    break;

                case PMProperties.IVABehindMask:
                    if (m_domeConfig is null)
                    {
                        m_domeConfig = new ConfPrivMskDomeConfig();
                    }

                    m_domeConfig.IVABehindMask = boolValue;

                    break;

                case PMProperties.Enlargement:
                    if (m_domeConfig is null)
                    {
                        m_domeConfig = new ConfPrivMskDomeConfig();
                    }

                    m_domeConfig.PrivMaskEnlargement = boolValue;

                    break;
                case PMProperties.BlurPixelizationLevel:
                    // A level of 0 makes Save leave out the blur record.
                    m_blurPixLevel = GuardedConvert.ToByte(value);
                    break;

                default:
                    base.SetProperty(name, value);
                    break;

            }
        }

        /// <summary>
        /// Builds one common-write payload: the colour tag when colour is supported, the polygons
        /// in ascending id order, the dome config tag if present, and the blur record if the level
        /// is above 0. The size is summed first with the same per-record lengths the writers use,
        /// so the pieces fill the buffer exactly.
        /// </summary>
        public override void Save(IDevice device, ushort cameraLine, Callback saved, PolygonEditor editor)
        {
            if (device == null || editor == null)
            {
                throw new ArgumentNullException();
            }

            finished = saved;
            camera = cameraLine;
            var polyList = editor.Values.ToList();
            // Single selection mode writes only the selected mask, or no mask when nothing is
            // selected.
            if (SingleSelectionMode)
            {
                polyList = new List<Polygon>();

                if (m_editor.SelectedPolygon != null)
                {
                    polyList.Add(m_editor.SelectedPolygon);
                }
            }


            // m_opts must already be loaded here; without colour support the colour tag is left
            // out.
            PrivMaskColor color = (m_opts.ColorSupport) ? colorConfig : null;

            // Example: a colour tag, two 4-point polygons and a blur level give 8 + 28 + 28 + 5 =
            // 69 bytes.
            UInt32 length = (uint)(color?.Length ?? 0);

            polyList.ForEach(item =>
            {
                length += (UInt32)(item.Vertices.Count * 4 + 12);
            });

            if (m_domeConfig != null) length += m_domeConfig.Length;
            if (m_blurPixLevel > 0) length += 5;

            byte[] resp = new byte[length];
            int start = 0;
            if (color != null)
            {
                System.Buffer.BlockCopy(color.RcppByteArray, 0, resp, start, color.Length);
                start += color.Length;
            }
            if (polyList != null)
            {
                polyList.OrderBy(p => p.Id).ToList().ForEach(item =>
                {
                    UInt16 temp = (ushort)(item.Vertices.Count * 4 + 12);
                    Buffer.BlockCopy(ToByteArray(item), 0, resp, start, temp);
                    start += temp;
                });
            }

            if (m_domeConfig != null)
            {
                // Copies the config's ValueArray for the fixed 12-byte tag length.
                System.Buffer.BlockCopy(m_domeConfig.ValueArray, 0, resp, start, m_domeConfig.Length);
                start += m_domeConfig.Length;
            }

            if (m_blurPixLevel > 0)
            {
                // Blur record: length 5 and tag 5 as high-byte-first words, then the level.
                System.Buffer.BlockCopy(new byte[] { 0x00, 0x05, 0x00, 0x05, m_blurPixLevel }, 0, resp, start, 5);
                start += 5;
            }


            // Restarts the pending count with the common write.
            m_toDo = 1;


            // When dome support is reported and SWVersionInt is below 1904, the current dome
            // position is also stored for the first listed mask, which is counted as a second
            // pending write.
            bool goDomePos = m_opts.RcpDomeSupport && (polyList.Count > 0 && polyList[0] != null);
            goDomePos = goDomePos && (device.SWVersionInt < 1904);

            if (goDomePos)
            {
                m_toDo++;
            }

            device.WriteDeviceValue(RcppCmdCodes.c_servPrivMaskCommonWrite, cameraLine, resp, GetValueOptions(null));

            if (goDomePos)
            {
                // The store command is sent after the common write, on the same camera line.
                ConfPrivMskDomePos pos = new ConfPrivMskDomePos(
                    tag: 0,
                    command: ConfPrivMskDomePosTag.COMMAND_storeCurrentDomePos,
                    maskid: polyList[0].Id);
                device.WriteDeviceValue(RcppCmdCodes.c_servPrivMaskActionWrite, cameraLine, pos.GetByteArray(), GetValueOptions(null));
            }
        }
    }
}
