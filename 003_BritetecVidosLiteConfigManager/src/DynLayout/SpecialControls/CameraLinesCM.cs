/*
 * Edits the multi-line camera name for every camera in the current target selection, shown in a
 * dynamic layout as one text control per line. LoadValues asks each device for its stamping
 * properties. Response stores them, and once a response has come back per device it requests the
 * name lines of each camera. Those bytes are parsed by CameraLines using the line count and width
 * of the camera's device. When RequestCount responses have arrived, the registered "n.LineName"
 * controls and the row value map are filled. SaveValues writes control text back into each
 * CameraLines and sends a lines-set and a name-set request per camera, so RequestCount is two per
 * camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class CameraLinesCM : DynControlManager<object>
    {
        static ClassInfo m_classInfo = null;
        /// <summary>
        /// Lazily builds one ClassInfo shared by all instances; both the desktop and the web
        /// factory return a new CameraLinesCM.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("cameraLinesCM");
                m_classInfo.createControl = (Attributes a) => { return new CameraLinesCM(); };
                m_classInfo.createWebControl = (Attributes a) => { return new CameraLinesCM(); };

            }
            return m_classInfo;
        }
        public override ClassInfo ClassInfo { get { return GetClassInfo(); } }

        /// <summary>
        /// Stamping properties per device, filled before any CameraLines for that device's cameras
        /// is built.
        /// </summary>
        System.Collections.Generic.Dictionary<IDevice, ConfEncStampingProperties> m_stampingProperty = new Dictionary<IDevice, ConfEncStampingProperties>();
        /// <summary>
        /// Parsed name lines per camera; its key set drives both the fill of the controls and
        /// SaveValues.
        /// </summary>
        Dictionary<ISubDevice, CameraLines> m_cameraLines = new Dictionary<ISubDevice, CameraLines>();
        IDynControl AddButton;
        IDynControl TableLayoutPanel;

        public CameraLinesCM()
        {
            m_control = new object();
        }

        /// <summary>
        /// Clears cached camera data and unhooks the Add handler before base disposal.
        /// </summary>
        public override void Dispose()
        {
            m_stampingProperty.Clear();
            m_cameraLines.Clear();
            if (AddButton != null)
            {
                AddButton.valueChanged -= new DynLayoutDefs.ValueChangedDelegate(AddButton_valueChanged);
            }
            base.Dispose();
        }

        const string ValmapLines = "ValmapLines";
        const string ValueMap = "valuemap";
        const string LineName = "LineName";
        const string Add = "Add";
        private const string MaxValAttr = "maxval";

        /// <summary>
        /// The value-map table and the Add button are kept here instead of being passed to the base
        /// registry, so they never take part in the per-line value handling.
        /// </summary>
        public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            if (key == ValmapLines && attibuteName == ValueMap)
            {
                this.TableLayoutPanel = iDynControl;
                return;
            }

            if (key == Add)
            {
                this.AddButton = iDynControl;
                // Removing before adding keeps a single subscription if the same button is
                // registered again.
                AddButton.valueChanged -= new DynLayoutDefs.ValueChangedDelegate(AddButton_valueChanged);
                AddButton.valueChanged += new DynLayoutDefs.ValueChangedDelegate(AddButton_valueChanged);
                return;
            }

            base.RegisterControl(iDynControl, attibuteName, key);
        }

        /// <summary>
        /// Base deregistration runs first; the local references are cleared only when the very same
        /// control is being removed.
        /// </summary>
        public override void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.DeregisterControl(iDynControl, attibuteName, key);
            if (key == ValmapLines && attibuteName == ValueMap)
            {
                if (iDynControl == TableLayoutPanel)
                {
                    this.TableLayoutPanel = null;
                    return;
                }
            }

            if (key == Add && AddButton == iDynControl)
            {
                AddButton.valueChanged -= new DynLayoutDefs.ValueChangedDelegate(AddButton_valueChanged);
                this.AddButton = null;
            }

        }

        /// <summary>
        /// Reveals the first hidden line control in dictionary order, so each click shows one more
        /// line; the button hides itself once no hidden line control remains.
        /// </summary>
        void AddButton_valueChanged(IDynControl idc)
        {
            foreach (var kv in m_registeredControlsByKey)
            {
                var key = GetKey(kv.Value);

                if (key.Contains(LineName) && !kv.Value.Visible)
                {
                    kv.Value.Visible = true;
                    break;
                }
            }
            AddButton.Visible = !AllVisible();
        }

        protected override void OnValueChanged(IDynControl iDynControl)
        {
            // Changes arriving in any state other than Loaded are not flagged as edits.
            if (State != ControlState.Loaded) return;

            IsValueChanged = true;
            base.OnValueChanged(iDynControl);
        }


        /// <summary>
        /// Device callbacks are marshalled onto Info.Sync; a frozen control ignores them, errors go
        /// to RWError, writes to ValueWritten and reads to Response.
        /// </summary>
        private void OnValueResponse(string id, object val, ValueOptions vo)
        {
            System.Action action = () =>
            {
                if (State == ControlState.Freeze) return;
                if (vo.Error)
                {
                    RWError(id, vo);
                    return;
                }

                if (!vo.IsReadOperation)
                {
                    ValueWritten(id, vo);
                    return;
                }

                Response(id, val, vo);
            };

            Info.Sync.BeginInvoke(action, null);
        }

        /// <summary>
        /// Shared completion for both set requests; the state object is taken as ValueOptions when
        /// it is one, otherwise a write option set is made.
        /// </summary>
        void rcpCallbackWrite(object obj, RcpHeader hdr, RcpInputStream payload)
        {
            ValueOptions vo = null;
            if (obj != null)
            {
                try
                {
                    vo = (ValueOptions)obj;
                }
                catch
                {
                }
            }
            if (vo == null) vo = new ValueOptions() { IsReadOperation = false };
            if (vo.CommandID == null)
            {
                vo.CommandID = RcpPlusValue.GetCmd(hdr.opCode, hdr.num);
            }

            byte[] data = new byte[0];
            // Payload bytes are only copied for a successful lines-get reply (status 0, action 1);
            // every other reply passes an empty array.
            if (hdr.status == 0 && hdr.action == 1 && hdr.opCode == OpCode.CAMNAME_LINES_GET)
            {
                try
                {
                    int ava = payload.available();
                    data = new byte[ava];
                    payload.read(data, 0, ava);
                }
                catch
                {
                }
            }
            // Forced to false so OnValueResponse routes this reply to ValueWritten, even when the
            // state object came from a read.
            vo.IsReadOperation = false;
            vo.Status = (int)hdr.status;
            this.OnValueResponse(vo.CommandID, data, vo);
        }

        /// <summary>
        /// Same extraction as rcpCallbackWrite, but the read flag of the state object is kept, so
        /// lines-get replies reach Response.
        /// </summary>
        void rcpCallbackRead(object obj, RcpHeader hdr, RcpInputStream payload)
        {
            ValueOptions vo = null;
            if (obj != null)
            {
                try
                {
                    vo = (ValueOptions)obj;
                }
                catch
                {
                }
            }
            if (vo == null) vo = ValueOptions.ReadValueOptions();
            if (vo.CommandID == null)
            {
                vo.CommandID = RcpPlusValue.GetCmd(hdr.opCode, hdr.num);
            }

            byte[] data = new byte[0];
            if (hdr.status == 0 && hdr.action == 1 && hdr.opCode == OpCode.CAMNAME_LINES_GET)
            {
                try
                {
                    int ava = payload.available();
                    data = new byte[ava];
                    payload.read(data, 0, ava);
                }
                catch
                {
                }
            }
            vo.Status = (int)hdr.status;
            this.OnValueResponse(vo.CommandID, data, vo);
        }

        void Response(string id, object val, ValueOptions vo = null)
        {
            if (State == ControlState.Freeze) return;
            if (vo == null) return;

            // Stamping branch: ReceivedCount rises even when the payload is null, so a missing
            // payload still counts toward the device total.
            if (RcppUtil.IsEqualTag(id, OpCode.ENC_STAMPING_PROPERTIES_GET))
            {
                ReceivedCount++;
                byte[] array = (byte[])val;
                if (array == null) return;
                m_stampingProperty[vo.Device] = new ConfEncStampingProperties(array);

                // Example: 2 devices and 3 cameras give RequestCount 5; after the second stamping
                // reply ReceivedCount is 2, which matches the device count and sends 3 lines-get
                // requests.
                if (ReceivedCount == Info.IDynParentControl.IResourceView.Targets.Devices.Count())
                {
                    foreach (var subDevice in Info.IDynParentControl.IResourceView.Targets.Cameras)
                    {
                        if (subDevice.Device.RcppDeviceClass != null)
                        {
                            ValueOptions valueOptions = GetValueOptions(OnValueResponse, subDevice);
                            valueOptions.Device = subDevice.Device;
                            // The camera is passed as the Tag through GetValueOptions, so the
                            // reply can be matched to its sub-device in the branch below.
                            subDevice.Device.RcppDeviceClass.Client.sendRequest(5000, OpCode.CAMNAME_LINES_GET, 0, (ushort)subDevice.ID, rcpCallbackRead, valueOptions);
                        }
                    }
                }
            }
            else if (RcppUtil.IsEqualTag(id, OpCode.CAMNAME_LINES_GET))
            {
                ReceivedCount++;
                if (val is byte[])
                {
                    var subDevice = vo.Tag as ISubDevice;
                    if (subDevice != null)
                    {
                        // Relies on the device's stamping properties already being stored, which
                        // the request order above ensures.
                        this.m_cameraLines[subDevice] = new CameraLines(m_stampingProperty[subDevice.Device], (byte[])val);
                    }
                    else if (vo.Device != null)
                    {
                        // Without a sub-device tag, the camera is found from the number in the
                        // command tag, made zero-based.
                        var idx = RcppUtil.GetValueNumDescr(id) - 1;
                        ISubDevice sdev = null;
                        if (vo.Device.TryGetCamera(idx, out sdev))
                        {
                            this.m_cameraLines[sdev] = new CameraLines(m_stampingProperty[vo.Device], (byte[])val);
                        }
                    }
                }
                // In the example, the three lines replies bring ReceivedCount to 5 and finish
                // loading.
                if (ReceivedCount == RequestCount)
                {
                    if (!ReadWriteError)
                    {
                        SetState(ControlState.Loaded);

                        if (this.TableLayoutPanel != null && this.m_cameraLines.Values.Count > 0)
                        {
                            var sb = new StringBuilder();
                            // Only rows that every camera supports are offered: MaxLines 3 and 4
                            // give the value map "0=0|1=1|2=2".
                            var max = this.m_cameraLines.Values.Select(v => v.MaxLines).Min();
                            for (int i = 0; i < max; i++)
                            {
                                if (sb.Length > 0) sb.Append("|");
                                sb.Append(string.Format("{0}={0}", i));
                            }

                            var valueMap = sb.ToString();
                            this.TableLayoutPanel.SetAttribute(ValueMap, valueMap);
                        }

                        SetValuesForRegistredControls();
                    }
                    if (ReadWriteError)
                    {
                        SetErrorMessageInGroup(ParentControl);
                    }
                }
            }
        }
        public override void LoadValues()
        {
            if (State == ControlState.Freeze) return;
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null) return;

            Reset();

            SetState(ControlState.Loading);
            // One stamping reply per device plus one lines reply per camera; the lines requests
            // themselves are sent from Response.
            RequestCount = Info.IDynParentControl.IResourceView.Targets.Devices.Count() + Info.IDynParentControl.IResourceView.Targets.Cameras.Count();
            foreach (IDevice d in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                // No Tag is given here; Response keys the stored properties by vo.Device instead.
                d.ReadDeviceValue(OpCode.ENC_STAMPING_PROPERTIES_GET, 0, GetValueOptions(OnValueResponse, null));
            }

            foreach (ISubDevice sd in Info.IDynParentControl.IResourceView.Targets.Cameras)
            {
                sd.Device.ReadDeviceValue(OpCode.CAMNAME_GET, (ushort)sd.ID, ValueOptions.ReadValueOptions());
            }
        }

        public override void SaveValues()
        {
            if (State == ControlState.Freeze) return;
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null) return;

            SetState(ControlState.Loading);
            // Two requests are sent for each camera below, so completion needs twice the camera
            // count.
            RequestCount = this.m_cameraLines.Count * 2;
            foreach (var cl in this.m_cameraLines)
            {
                foreach (var i in Enumerable.Range(0, cl.Value.Lines.Count))
                {
                    // Keys take the form "0.LineName", "1.LineName" and so on, matching the line
                    // index.
                    string key = String.Format("{0}.{1}", i, LineName);
                    IDynControl ctrl = null;
                    if (m_registeredControlsByKey.TryGetValue(key, out ctrl))
                    {
                        // A control showing differing values across cameras is skipped, so each
                        // camera keeps the line it read.
                        if (ctrl != null && !ctrl.MultipleValue)
                        {
                            cl.Value.Lines[i] = ctrl.ValueString;
                        }
                    }
                }

                var camera = cl.Key;

                RcpOutputStream outStream = new RcpOutputStream();
                ValueOptions valOptionsLen = GetValueOptions(OnValueResponse, camera);
                valOptionsLen.Device = camera.Device;

                RcpOutputStream outStreamLen = new RcpOutputStream();
                ValueOptions valOptionsLen2 = GetValueOptions(OnValueResponse, camera);
                valOptionsLen2.Device = camera.Device;

                // The camera name is set from the first line as UTF-16 big-endian text followed by
                // a zero 16-bit terminator.
                var deviceNameBuffer = Encoding.BigEndianUnicode.GetBytes(cl.Value.Lines[0]);
                outStreamLen.write(deviceNameBuffer, 0, deviceNameBuffer.Length);
                outStreamLen.writeUShort((ushort)0);
                var bytes = cl.Value.GetPayload();
                outStream.write(bytes, 0, bytes.Length);
                // Both requests carry separate option objects with the camera as Tag and its
                // device set.
                camera.Device.RcppDeviceClass.Client.sendRequest(5000, OpCode.CAMNAME_LINES_SET, (ushort)0, (ushort)camera.ID, outStream, rcpCallbackWrite, valOptionsLen);
                camera.Device.RcppDeviceClass.Client.sendRequest(5000, OpCode.CAMNAME_SET, (ushort)0, (ushort)camera.ID, outStreamLen, rcpCallbackWrite, valOptionsLen2);
            }
        }

        /// <summary>
        /// Clears cached properties and lines so a reload starts from empty collections.
        /// </summary>
        public override void Reset()
        {
            m_stampingProperty.Clear();
            m_cameraLines.Clear();
            base.Reset();
        }

        #region helper
        /// <summary>
        /// True when no registered control whose key contains LineName is hidden; with no such
        /// controls it is also true.
        /// </summary>
        private bool AllVisible()
        {
            foreach (var kv in m_registeredControlsByKey)
            {
                var key = GetKey(kv.Value);

                if (key.Contains(LineName) && !kv.Value.Visible)
                {
                    return false;
                }
            }
            return true;
        }

        private void SetValuesForRegistredControls()
        {
            // The smallest per-line character limit over all cameras, or 0 with no cameras, so
            // text fits every selected camera.
            var maxBytesPerLine = this.m_cameraLines.Values.Count > 0 ? this.m_cameraLines.Values.Select(l => l.MaxCahracters).Min() : 0;

            foreach (var kv in m_registeredControlsByKey)
            {
                var ctrl = kv.Value;
                if (ctrl != null)
                {
                    var key = this.GetKey(ctrl);

                    if (key.Contains("."))
                    {
                        var parts = key.Split('.');
                        int id = 0;
                        // A key such as "2.LineName" splits into index 2 and the LineName suffix;
                        // other keys are left untouched.
                        if (parts.Length == 2 && int.TryParse(parts[0], out id) && parts[1] == LineName)
                        {
                            ctrl.Reset();
                            // Each control expects one value per camera, which lets it detect
                            // whether the cameras agree.
                            ctrl.RequestCount = this.m_cameraLines.Count;
                            foreach (var kvCL in this.m_cameraLines)
                            {
                                var line = string.Empty;
                                // A camera with fewer lines than the index adds an empty string,
                                // and the zero padding from the fixed slot is stripped.
                                if (id < kvCL.Value.Lines.Count)
                                {
                                    line = kvCL.Value.Lines[id];
                                    line = line.Replace("\0", "");
                                }
                                ctrl.AddValue(ctrl.Info.ID, line, null);
                            }

                            // Empty lines stay hidden unless cameras disagree, leaving the Add
                            // button to reveal them.
                            ctrl.Visible = ctrl.MultipleValue || !string.IsNullOrEmpty(ctrl.ValueString);
                            ctrl.SetAttribute(MaxValAttr, maxBytesPerLine.ToString());
                        }
                    }
                }
            }

            if (AddButton != null)
            {
                AddButton.Visible = !AllVisible();
            }
        }

        /// <summary>
        /// One camera's name split into fixed-width UTF-16 big-endian slots, with the count and
        /// width taken from the device's stamping properties.
        /// </summary>
        class CameraLines
        {
            public List<string> Lines = new List<string>();
            public ushort MaxLines;
            public ushort MaxCahracters;
            int _mMaxBytesPerLine;

            public CameraLines(ConfEncStampingProperties properties, byte[] array)
            {
                this.MaxLines = properties.CamNameLines;
                this.MaxCahracters = properties.UTF16CharsPerLine;
                _mMaxBytesPerLine = (int)properties.UTF16CharsPerLine * 2;
                int pos = 0;
                int line = 0;
                // Example: 20 characters per line gives 40-byte slots; a 120-byte array with
                // CamNameLines 4 yields 3 lines at offsets 0, 40 and 80, since the next slot would
                // end past 120.
                while (pos + this._mMaxBytesPerLine <= array.Length && line < this.MaxLines)
                {
                    string newS = Encoding.BigEndianUnicode.GetString(array, pos, this._mMaxBytesPerLine);
                    this.Lines.Add(newS);
                    line++;
                    pos += this.MaxCahracters * 2;
                }
            }

            public byte[] GetPayload()
            {
                // Builds a zeroed buffer of MaxLines slots and reads Lines at every slot index, so
                // Lines must hold at least MaxLines entries.
                byte[] data = Enumerable.Repeat((byte)0, this.MaxLines * this._mMaxBytesPerLine).ToArray();
                for (int line = 0; line < this.MaxLines; line++)
                {
                    byte[] b = Encoding.BigEndianUnicode.GetBytes(this.Lines[line]);
                    int count = this._mMaxBytesPerLine;
                    // Text longer than a slot is cut: 25 characters encode to 50 bytes, of which
                    // 40 are copied; shorter text leaves zero padding.
                    if (count > b.Length) count = b.Length;
                    Array.Copy(b, 0, data, line * this._mMaxBytesPerLine, count);
                }
                return data;
            }
        }

        #endregion
    }
}
