/*
 * Reads, edits and writes VCA mask polygons for one camera line and moves a dome to the selected
 * mask. Load checks the camera's profile lock and enters a configuration mode through a BiCom
 * write with retries, then reads the mask options. Resp handles every reply: once the options
 * arrive it reads the mask data and parses its tags into polygons in the editor. Save packs a
 * 12-byte global options tag plus one tag per polygon into a single buffer and may then position
 * the dome. The base parser's counters m_toDo, m_finished and m_error are raised as requests are
 * issued and answered, and CheckIO runs after each reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using static Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.PrivacyMaskParser;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class VirtualMasksParser : PolygonParser
    {

        public const ushort TAG_POLYGON = 2;  //Tag size (2) + Tag Type (2) + length fix (8) + VertexSize * VertexCount
        public const ushort TAG_GLOBAL_OPT = 3; // Tag size (2) + Tag Type (2) + length fixed size (8)

        /// <summary>
        /// Fill colours for polygons whose PolygonEnabled property is true and false;
        /// OnPropertyChanged, CreatePolygon and Add apply them.
        /// </summary>
        private const string colorActive = "3300FF00";
        private const string colorInactive = "33000000";
        private const string MasksEnabled = "MasksEnabled";
        private const string DisableMasks = "DisableMasks";
        private const string BiComMasks = "BiComMasks";
        /// <summary>
        /// Key of the BiCom value written with 1 to enter configuration mode and with 0 to leave
        /// it.
        /// </summary>
        private const string ConfigurationDeviceModeInit = "bicom:0008028003us";

        #region privat member 

        /// <summary>
        /// Written as the single reserved byte after the vertex count in every serialized polygon
        /// tag.
        /// </summary>
        private static byte m_reserverd1 = 0x00; //privat mask vca privacy
        /// <summary>
        /// Written as the four reserved bytes that follow the reserved byte in every polygon tag.
        /// </summary>
        private static uint m_reserverd2 = 0x00000000;//privat mask vca privacy
        /// <summary>
        /// Stays null until the options reply is parsed; GetProperty, the selection handler and
        /// Save check it before using dome support.
        /// </summary>
        private ConfVCAMskOptions m_opts = null;
        /// <summary>
        /// Raw copy of the global options tag, header included; byte 4 holds the disable flag,
        /// where 1 means masks are off.
        /// </summary>
        private byte[] m_globalOptions = null;
        private byte m_lastPolygon = 0;
        /// <summary>
        /// Together with m_lastPolygon, records whether the dome was already moved to the currently
        /// selected mask, so PTZNeeded can skip repeat moves.
        /// </summary>
        private bool m_domeMoved = false;
        /// <summary>
        /// Starts true, so delayed start retries and the lock-release callback do nothing until
        /// Freeze(false) is called.
        /// </summary>
        private bool m_freeze = true;
        /// <summary>
        /// Cancels pending 500 ms retry delays in StartConfig; Freeze replaces it after cancelling,
        /// so later retries get a live token.
        /// </summary>
        private CancellationTokenSource m_cts = new CancellationTokenSource();
        #endregion

        /// <summary>
        /// Set only after the device accepts the configuration-mode start; cleared by Reset or by a
        /// successful stop reply.
        /// </summary>
        private bool m_inited = false;

        public VirtualMasksParser()
        {
            // "True" in any letter case maps to "1"; anything else, including unparseable text,
            // maps to "0".
            ModeToUint = (val) =>
            {
                bool b = false;
                bool.TryParse(val, out b);
                if (!b) return "0";
                return "1";
            };

            // Any nonzero number maps to "True"; zero or unparseable text maps to "False".
            ModeFromUint = (val) =>
            {
                uint m = 0;
                uint.TryParse(val, out m);
                if (m != 0) return bool.TrueString;
                return bool.FalseString;
            };
        }
        protected static Dictionary<uint, ModeDescriptor> m_modes = new Dictionary<uint, ModeDescriptor>()
        {
            {0, new ModeDescriptor(tr("disabled"), string.Empty)},
            {1, new ModeDescriptor(tr("enabled"), "active")}
        };

        public static string tr(string text)
        {
            return Translator.Translate("PolygonEditor", text);
        }

        /// <summary>
        /// Overridden only so this class can set Enabled from the global options flag.
        /// </summary>
        public override bool Enabled
        {
            get { return base.Enabled; }
            protected set { base.Enabled = value; }
        }
        public override PolygonEditor.Mode Mode => PolygonEditor.Mode.VirtualMask;

        public override IEnumerable<KeyValuePair<uint, ModeDescriptor>> Modes => m_modes;

        public override string SupportedModes => "PolygonEnabled";

        /// <summary>
        /// DisableMasks and MasksEnabled both read byte 4, so a value other than 0 or 1 makes both
        /// report False. Without options, the defaults are "not disabled" and "enabled". BiComMasks
        /// reports True when the dome lacks RCP support, and "unknown" before the options are read.
        /// </summary>
        public override object GetProperty(string name)
        {
            if (name == DisableMasks)
            {
                if (m_globalOptions != null && m_globalOptions.Length > 4)
                {
                    return (m_globalOptions[4] == 1).ToString();
                }
                else return bool.FalseString;
            }
            else if(name == BiComMasks)
            {
                if (m_opts != null)
                    return (m_opts.RcppSupportOnDome == 0).ToString();
                else return "unknown";
            }
            else if(name == MasksEnabled)
            {
                if (m_globalOptions != null && m_globalOptions.Length > 4)
                {
                    return (m_globalOptions[4] == 0).ToString();
                }
                else return bool.TrueString;
            }

            return base.GetProperty(name);
        }

        public override void SetProperty(string name, string value)
        {
            // Creates a default 12-byte options tag when none was loaded: byte 1 holds the length
            // 12 and byte 3 the tag type 3. Any value other than exactly "False" (for example
            // "false") sets the disable flag.
            if (name == DisableMasks)
            {
                if (m_globalOptions == null)
                {
                    m_globalOptions = new byte[12];
                    m_globalOptions[1] = 12;
                    m_globalOptions[3] = 3;
                }

                byte b = 0;
                if (value != bool.FalseString) b = 1;
                m_globalOptions[4] = b;
                Enabled = b != 1;
            }

            // Every property, including DisableMasks, is also passed to the base parser.
            base.SetProperty(name, value);


        }

        /// <summary>
        /// Recolours a polygon when its PolygonEnabled value changes; a value that does not parse
        /// as true gets the inactive colour.
        /// </summary>
        protected override void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            var p = sender as Polygon;
            if (p == null || args.PropertyName != "PolygonEnabled") return;
            bool b = false;

            bool.TryParse(p.Properties["PolygonEnabled"], out b);
            p.Properties["PolygonColor"] = b ? colorActive : colorInactive;

        }

        protected override void Resp(string id, object val, ValueOptions vo)
        {
            // Requests sent with ignoreError have their error turned into success and are treated
            // as the read or write the helper names. A failed dome move therefore still counts
            // toward m_finished.
            var helper = vo.Tag as RequestHelper;
            if (helper != null && helper.ignoreError && vo.Error)
            {
                vo.Status = Britetec.RcpPlus.RcpStatus.Ok;
                vo.ErrorMessage = null;
                vo.IsReadOperation = helper.isRead;
            }
            if (vo.Error)
            {
                ++m_error;
            }
            else if (!vo.IsReadOperation)
            {
                // Among writes, only dome positioning and mask data writes advance m_finished.
                if (RcppUtil.IsEqualTag(id, OpCode.PrivMskDomePos) || RcppUtil.IsEqualTag(id, OpCode.VCAMskDataWrite))
                    ++m_finished;
            }
            else
            {
                var data = val as byte[];
                if (RcppUtil.IsEqualTag(id, OpCode.ConfVCAMskOptions))
                {
                    m_opts = new ConfVCAMskOptions(data);
                    // A dome without RCP support counts as an error and ends the load without
                    // reading the mask data.
                    if (m_opts.RcppSupportOnDome == 0)
                    {
                        ++m_error;
                        CheckIO();
                        return;
                    }
                    m_singleSelectionMode = true;
                    m_rectMode = !m_opts.PolygonSupport;
                    m_maxNodes = (byte)m_opts.MaxNrOfVertices;
                    m_maxPolyCount = m_opts.MaxNrOfPrivMasks;
                    // Adds the upcoming mask data read to m_toDo and closes the options read,
                    // keeping the counters balanced before the second request.
                    ++m_toDo;
                    ++m_finished;
                    m_device.ReadDeviceValue(OpCode.VCAMskData, camera, GetValueOptions());
                }

                if (RcppUtil.IsEqualTag(id, OpCode.VCAMskData))
                {
                    int p=0;
                    if (data == null || data.Length < 4) { ++m_finished; CheckIO(); return; }
                    // The editor is emptied before parsing, so the device contents replace
                    // whatever was shown.
                    m_editor.Clear();
                    // Each tag starts with a 2-byte length covering the whole tag, followed by a
                    // 2-byte type. Example: a 12-byte options tag plus a 20-byte polygon tag: p
                    // goes 0, then 12, then 32, and the loop stops because 36 > 32.
                    while (p + 4 <= data.Length)
                    {
                        ushort len = Utils.ToUInt16(data, p);
                        ushort tt = Utils.ToUInt16(data, p + 2);
                        // A length below the header size, or one running past the buffer, stops
                        // parsing and keeps the polygons parsed so far.
                        if (len < 4 || len > data.Length - p)
                            break;
                        if (tt == TAG_GLOBAL_OPT && len > 4)
                        {
                            m_globalOptions = new byte[len];
                            Array.Copy(data, p, m_globalOptions, 0, len);
                            p += len;
                            // Requiring len > 4 guarantees that index 4 exists before the flag is
                            // read.
                            Enabled = m_globalOptions[4] != 1;
                        }
                        else if (tt == TAG_POLYGON)
                        {
                            if (len < 12)
                                break;
                            // CreatePolygon advances p past the tag. It throws on an inconsistent
                            // tag, and nothing in this method catches that.
                            Polygon poly = CreatePolygon(data, ref p);
                            m_editor.Add(poly.Id, poly);
                        }
                        else
                            p += len;                        
                    }

                    ++m_finished;
                }
            }
            CheckIO();
        }

        /// <summary>
        /// Builds one polygon tag: length, type 2, enabled byte, id, vertex count, reserved byte,
        /// four reserved bytes, then 4 bytes per vertex. Example: 3 vertices give 3*4+12 = 24
        /// bytes. The ushort fields are written in the reverse of BitConverter's byte order.
        /// </summary>
        protected override byte[] ToByteArray(Polygon polygon)
        {
            ushort len = (ushort)(polygon.Vertices.Count * 4 + 12); //Vertex structure = 4 bytes, overall len = 4 * vertice count + header (4b tagLen+tagType + 8b others)
            byte[] b = new byte[len];
            var offset = 0;

            Buffer.BlockCopy(BitConverter.GetBytes(len).Reverse().ToArray(), 0, b, offset, 2);
            offset += 2;

            Buffer.BlockCopy(BitConverter.GetBytes(TAG_POLYGON).Reverse().ToArray(), 0, b, offset, 2);
            offset += 2;

            bool isEnabled = false;
            string val = string.Empty;
            if (polygon.Properties.TryGetValue("PolygonEnabled", out val))
                bool.TryParse(val, out isEnabled);

            Buffer.SetByte(b, offset++, (byte)(isEnabled ? 1 : 0));
            Buffer.SetByte(b, offset++, polygon.Id);
            Buffer.SetByte(b, offset++, (byte)polygon.Vertices.Count);
            Buffer.SetByte(b, offset++, m_reserverd1);
            Buffer.BlockCopy(BitConverter.GetBytes(m_reserverd2).Reverse().ToArray(), 0, b, offset, 4);
            offset += 4;

            foreach (VertexUShort vertex in polygon.Vertices)
            {
                Buffer.BlockCopy(vertex.ByteArrayValue, 0, b, offset, 4);
                offset += 4;
            }

            return b;
        }

        /// <summary>
        /// Besides the base reset, clears m_inited so the next Init sends the configuration-mode
        /// start again, and forgets the dome position and status.
        /// </summary>
        public void Reset()
        {
            base.Reset();
            m_lastPolygon = 0;
            m_inited = false;
            m_domeMoved = false;
            m_statusInfo = null;
        }

        /// <summary>
        /// Parses the polygon tag at start and moves start past its declared length. This happens
        /// even when a check fails and InvalidOperationException is thrown, so the caller's
        /// position is already advanced.
        /// </summary>
        protected override Polygon CreatePolygon(byte[] arr, ref int start)
        {
            var offset = start;
            var len = Utils.ToUInt16(arr, offset);
            offset += 2;

            if (len < 12 || len > arr.Length - start)
            {
                start = start + len;
                throw new InvalidOperationException();
            }

            var tagType = Utils.ToUInt16(arr, offset);

            if (tagType != TAG_POLYGON)
            {
                start = start + len;
                throw new InvalidOperationException();
            }

            offset += 2;

            var isEnabled = arr[offset++] == 0x01;
            byte myID = arr[offset++];
            byte vertexCount = arr[offset++];

            // The declared length must hold the 12-byte header plus 4 bytes per vertex. Example: 2
            // vertices need 20.
            if (12 + vertexCount * 4 > len)
            {
                start = start + len;
                throw new InvalidOperationException();
            }

            // Skips the reserved byte and the four reserved bytes that ToByteArray writes.
            offset++;
            offset += 4;
            List<VertexUShort> vertices = new List<VertexUShort>();

            for (int index = 0; index < vertexCount; index++)
            {
                vertices.Add(new VertexUShort(arr, ref offset));
            }

            // In rectangle mode, a four-vertex shape whose first edge is horizontal is reordered
            // to v0, v3, v2, v1. This reverses the vertex order, so the first edge becomes the
            // vertical one.
            if (RectMode && vertices.Count == 4 && vertices[0].X != vertices[1].X && vertices[0].Y == vertices[1].Y)
            {
                vertices = new List<VertexUShort>() { vertices[0], vertices[3], vertices[2], vertices[1] };
            }

            // Bytes left between the last vertex and the end of the tag also count as a malformed
            // tag.
            if (offset != start + len)
            {
                start = start + len;
                throw new InvalidOperationException();
            }

            start = start + len;
            Polygon polygon = new Polygon(myID++, vertices, RectMode);
            polygon.Properties["PolygonEnabled"] = isEnabled ? bool.TrueString : bool.FalseString;
            polygon.Properties["PolygonColor"] = isEnabled ? colorActive : colorInactive;
            polygon.PropertyChanged += this.OnPropertyChanged;
            return polygon;
        }

        public override void Freeze(bool on)
        {
            // Freezing cancels any pending start retry. When a device is attached, it also leaves
            // configuration mode through Cleanup.
            m_freeze = on;
            if(on)
            {
                m_cts.Cancel();
                m_cts = new CancellationTokenSource();
            }
            if (m_device == null) return;
            if (on)
                Cleanup();
        }

        /// <summary>
        /// Stores the callback, camera line, device and editor for the asynchronous chain. Init
        /// then continues in ContinueLoad.
        /// </summary>
        public override void Load(IDevice device, ushort cameraline, Callback loaded, PolygonEditor editor)
        {
            if (device == null || editor == null)
                throw new ArgumentNullException();

            finished = loaded;
            camera = cameraline;

            m_device = device;
            m_editor = editor;
            Init(this.ContinueLoad);
        }

        private void ContinueLoad(bool success)
        {
            // A failed lock or configuration start ends the load as an error through CheckIO.
            if (!success)
            {
                m_error = 1;
                CheckIO();
                return;
            }
            // Removing the handler before adding it keeps repeated loads from subscribing it
            // twice.
            m_editor.polygonSelectionChanged -= m_editor_polygonSelectionChanged;
            m_editor.polygonSelectionChanged += m_editor_polygonSelectionChanged;

            m_toDo = 1;
            m_device.ReadDeviceValue(OpCode.ConfVCAMskOptions, (ushort)0, GetValueOptions());

        }

        /// <summary>
        /// True when a mask is selected and the dome either has not moved yet or was moved for a
        /// different mask.
        /// </summary>
        private bool PTZNeeded()
        {
            return m_editor.SelectedPolygonIndex != -1 && (!m_domeMoved || (m_lastPolygon != m_editor.SelectedPolygonIndex));
        }


        private void m_editor_polygonSelectionChanged()
        {
            // Only in single-selection mode and with dome support confirmed by the loaded options.
            if (SingleSelectionMode && m_opts != null && m_opts.RcppSupportOnDome != 0 && PTZNeeded())
            {
                m_lastPolygon = (byte)m_editor.SelectedPolygonIndex;
                m_domeMoved = true;

                base.Reset();
                ++m_toDo;
                ConfPrivMskDomePos pos = new ConfPrivMskDomePos(0, 0, (byte)m_editor.SelectedPolygonIndex);
                // Errors are ignored, so a failed move still completes the request count in Resp.
                m_device.WriteDeviceValue(OpCode.PrivMskDomePos, camera, pos.GetByteArray(), GetValueOptions(new RequestHelper() { ignoreError = true, isRead = false }));
            }
        }

        StatusInfo m_statusInfo = null;

        protected override StatusInfo GetErrorReason()
        {
            return m_statusInfo;
        }

        /// <summary>
        /// Each call allows 10 retries of the configuration start. A camera missing from the device
        /// fails at once, and a profile locked by another client fails with a Locked status shown
        /// through GetErrorReason.
        /// </summary>
        private void Init(Action<bool> continueWith)
        {
            if (m_device == null) return;

            m_configStartTries = 10;

            ISubDevice cam;
            if (!m_device.Camera.TryGetValue(camera, out cam) || cam == null)
            {
                continueWith(false);
                return;
            }
            if (cam as Camera != null)
            {
                // A lock held by this client is released first. The one-shot handler unsubscribes
                // itself once this camera's lock leaves LockedByMe, and it starts configuration
                // only if the parser is not frozen.
                if ((cam as Camera).Lock.State == Controls.DynLayout.SpecialControls.VCA.LockState.LockedByMe)
                {

                    Controls.DynLayout.SpecialControls.VCA.ProfileLockChanged onChanged = null;
                    onChanged = (l, s) =>
                    {
                        if (l == (cam as Camera).Lock && s != Controls.DynLayout.SpecialControls.VCA.LockState.LockedByMe)
                        {
                            Controls.DynLayout.SpecialControls.VCA.LockManager.lockChanged -= onChanged;
                            if (m_freeze) return;
                            StartConfig(continueWith);
                        }
                    };
                    Controls.DynLayout.SpecialControls.VCA.LockManager.lockChanged += onChanged;
                    Controls.DynLayout.SpecialControls.VCA.LockManager.UnLock(new List<Camera>() { cam as Camera });
                    return;
                }
                else if ((cam as Camera).Lock.State == Controls.DynLayout.SpecialControls.VCA.LockState.LockedByOther)
                {
                    ++m_error;
                    m_statusInfo = new StatusInfo(Design.IxdalinStyle2018.ControlStatus.Locked, TabPageVideo.TranslatedMessages.ConfigurationInProgress, TabPageVideo.TranslatedMessages.ConfigurationInProgress, IconEnum.Locked);
                    continueWith(false);
                    return;
                }

            }

            // Sub-devices that are not a Camera skip the lock check.
            StartConfig(continueWith);


        }

        private int m_configStartTries = 0;

        private void StartConfig(Action<bool> continueWith)
        {
            // When configuration mode is not yet entered, a stop request is sent before the start,
            // so a device left in configuration mode is put back into a known state first.
            if (!m_inited)
            {
                // The stop write's reply goes to OnStopConfig; the start write below has its own
                // handler.
                m_device.WriteBiComValue(ConfigurationDeviceModeInit, 0, m_control.GetValueOptions(this.OnStopConfig));//Set camera ok
                Device.ValueResponseEvent resp = null;
                // The handler refers to itself, so every retry reuses it. Because the counter is
                // decremented after the check, a budget of 10 gives the first write plus up to 10
                // retries, 500 ms apart, before continueWith(false).
                resp = (c, o, vo) =>
                {
                    if (vo.Error)
                    {
                        Task.Delay(500, m_cts.Token).ContinueWith((x) =>
                        {
                            if (x.IsCanceled)
                                return;
                            if (m_freeze) return;
                            if (m_configStartTries-- > 0)
                                m_device.WriteBiComValue(ConfigurationDeviceModeInit, 1, m_control.GetValueOptions(resp));//Set camera ok
                            else continueWith(false);
                        });
                        return;
                    }

                    m_inited = true;
                    continueWith(true);

                };
                m_device.WriteBiComValue(ConfigurationDeviceModeInit, 1, m_control.GetValueOptions(resp));//Set camera ok
            }
            else
                continueWith(true);

        }

        /// <summary>
        /// Leaves configuration mode only if it was entered. m_inited stays true until OnStopConfig
        /// sees a successful reply.
        /// </summary>
        public override void Cleanup()
        {
            if (m_device != null && m_inited)
                m_device.WriteBiComValue(ConfigurationDeviceModeInit, 0, m_control.GetValueOptions(this.OnStopConfig));//Set camera ok

        }

        private void OnStopConfig(string id, object val, ValueOptions vo)
        {
            if (!vo.Error)
                m_inited = false;

        }

        /// <summary>
        /// New polygons start disabled and inactive-coloured, are hooked to the recolouring
        /// handler, and are stored in the editor under their id.
        /// </summary>
        public override void Add(byte id, List<VertexUShort> veritices, PolygonEditor editor)
        {
            Polygon p = new Polygon(id, veritices, this.RectMode);
            p.Properties["PolygonEnabled"] = bool.FalseString;
            p.Properties["PolygonColor"] = colorInactive;
            p.PropertyChanged += this.OnPropertyChanged;
            editor[id] = p;
        }

        public override void Save(IDevice device, ushort cameraLine, Callback saved, PolygonEditor editor)
        {
            if (device == null || editor == null)
                throw new ArgumentNullException();

            finished = saved;
            camera = cameraLine;
            // One request is expected for the mask data write; dome positioning adds a second.
            m_toDo = 1;
            List<Polygon> polygons = editor.Values.ToList();

            // In single-selection mode only the mask selected in the editor stored by Load is
            // written, or none if nothing is selected.
            if (SingleSelectionMode)
            {
                polygons = new List<Polygon>();
                if (m_editor.SelectedPolygon != null)
                    polygons.Add(m_editor.SelectedPolygon);
            }
            var tags = new List<byte[]>();

            var opts = new byte[12];
            // Only an options tag of exactly 12 bytes is reused. Otherwise a default tag is
            // written whose byte 4 is 0, meaning masks enabled.
            if (m_globalOptions != null && m_globalOptions.Length == opts.Length)
            {
                Array.Copy(m_globalOptions, opts, opts.Length);
            }
            else
            {
                opts[1] = 12;
                opts[3] = (byte)TAG_GLOBAL_OPT;
            }

            tags.Add(opts);

            // Polygons are written in ascending id order after the options tag. Example: options
            // 12 bytes plus one 4-vertex polygon of 28 bytes gives a 40-byte buffer.
            polygons.OrderBy(kvp => kvp.Id).ToList().ForEach(item =>
            {
                tags.Add(this.ToByteArray(item));
            });

            var buffer = new byte[tags.Sum(b => b.Length)];
            int bufPos = 0;
            foreach (var b in tags)
            {
                Array.Copy(b, 0, buffer, bufPos, b.Length);
                bufPos += b.Length;
            }

            device.WriteDeviceValue(OpCode.VCAMskDataWrite, cameraLine, buffer, GetValueOptions());

            // Without loaded options, the dome is not positioned.
            bool hasDomeSupport = m_opts != null && m_opts.RcppSupportOnDome != 0 && polygons.Count > 0 && polygons[0] != null;

            if(hasDomeSupport)
            {
                ++m_toDo;
                // The dome is moved to the first polygon in the list, which is the selected one in
                // single-selection mode, with errors ignored.
                ConfPrivMskDomePos pos = new ConfPrivMskDomePos(0, 1, polygons[0].Id);
                device.WriteDeviceValue(OpCode.PrivMskDomePos, cameraLine, pos.GetByteArray(), GetValueOptions(new RequestHelper() { ignoreError = true, isRead = false }));
            }
        }
    }

    /// <summary>
    /// Typed view of the mask options reply. Resp uses the polygon support, vertex limit, mask
    /// limit and dome support to set up the editor.
    /// </summary>
    public class ConfVCAMskOptions : ConfBase
    {
        public bool RectangleSupport
        {
            get { return GetBool(1); }
        }

        public bool PolygonSupport
        {
            get { return GetBool(2); }
        }

        public int MaxNrOfVertices
        {
            get { return GetInt(3); }
        }

        public byte MaxNrOfPrivMasks
        {
            get { return m_valArr[4]; }
        }

        public byte RcppSupportOnDome
        {
            // Zero makes Resp stop the load with an error and makes BiComMasks report True.
            get { return m_valArr[7]; }
        }

        public int NrVcaMskLines
        {
            get { return GetInt(9); }
        }

        public ConfVCAMskOptions()
            : base()
        {
        }

        public ConfVCAMskOptions(byte[] arr)
            : base(arr)
        {
        }
     
    }
}
