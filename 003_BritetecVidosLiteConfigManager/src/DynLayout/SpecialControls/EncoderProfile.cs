/*
 * Reads encoder profile, resolution, frame-rate, GOP and coder-mode parameters from every targeted
 * device and camera, caches the answers in dictionaries keyed by camera or device, and turns them
 * into value maps, visibility and enabled states for per-stream profile controls. LoadValues
 * issues the reads on the master instance, and AddValue files each response by its parsed opcode
 * and descriptor. Some responses start follow-up reads, and OnValuesLoaded then fills the master
 * and each slave. Slaves are EncoderProfile controls registered under the key Master; their cache
 * properties forward to the master, and only slaves write in SaveValues, limited to resolution and
 * bitrate optimization. A profile descriptor is the profile number 1 to 8, with the video coder ID
 * in the high byte when a device keeps profiles per coder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.RcpPlus;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data;
using System.ComponentModel;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Garnerex.DormeTra.ConfigManager.Shared.Converters.Unicode;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Collections;
using ValueContainer = Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class EncoderProfile : DynControlManager<object>
    {
        /// <summary>
        /// Opcodes used for reads and writes below. AddValue switches on the same numbers written
        /// as literals, and AllwoedErrors repeats one of them, so changing a value here means
        /// changing those places too.
        /// </summary>
        private const Britetec.RcpPlus.OpCode MaxGopLen = (OpCode)0xB9D0830;
        private const Britetec.RcpPlus.OpCode GopStructOpt = (OpCode)0xBEF0C30;
        private const Britetec.RcpPlus.OpCode MPEG4Names = (OpCode)0x6021030;
        private const Britetec.RcpPlus.OpCode BaseOperationModeTypeReq = (OpCode)0xC950830;
        private const Britetec.RcpPlus.OpCode EncProfileResolutionsOptions = (OpCode)0xC990C30;
        private const Britetec.RcpPlus.OpCode MPEG4Resolution = (OpCode)0x6080830;
        private const Britetec.RcpPlus.OpCode BaseFrameRate = (OpCode)0xAD60830;
        private const Britetec.RcpPlus.OpCode VidoInputFormat = (OpCode)0x5040830;
        private const Britetec.RcpPlus.OpCode CoderOperationModeOptions = (OpCode)0xCA30C30;
        private const Britetec.RcpPlus.OpCode CoderOperationModeRead = (OpCode)0xA9C0830;
        private const Britetec.RcpPlus.OpCode CoderSpecificEncProf = (OpCode)0xC9B0830;
        private const Britetec.RcpPlus.OpCode Mpeg4Defaults = (OpCode)0x6010031;
        private const Britetec.RcpPlus.OpCode RefFramesPSliceMax = (OpCode)0x6280130;
        private const Britetec.RcpPlus.OpCode FrameSkipRatio = (OpCode)0x6060830;
        private const Britetec.RcpPlus.OpCode BaseOperationMode = (OpCode)0xAD30C30;
        private const Britetec.RcpPlus.OpCode BaseOperationModeCapsVerbose = (OpCode)0xC7C0C30;
        private const Britetec.RcpPlus.OpCode BitRateOptimization = (OpCode)0xC370C30;
        private const Britetec.RcpPlus.OpCode BitRateOptimizationOptions = (OpCode)0xC490C30;
        /// <summary>
        /// Keys under which attributes are registered. SetValuesForRegistredControls builds a
        /// different attribute value for each of these keys, and any other key falls back to the
        /// base Get value.
        /// </summary>
        private const string ProfilesVM = "profilesVM";
        private const string GopStructureVM = "gopStructureVM";
        private const string FrameRateVM = "frameRateVM";
        private const string ResolutionVM = "resolutionVM";
        private const string SDResInfo = "sdResolutioInfo";
        private const string EnhancedPredictionVisible = "enhPredict";
        private const string IFrameDistVM = "iFrameDistVM";
        /// <summary>
        /// The index control registered under ProfilesVM. Its index change events are forwarded to
        /// the slaves so they reapply values for the selected profile.
        /// </summary>
        private IDynIndexControl IndexTab = null;
        /// <summary>
        /// One ProfileControls per stream, keyed by the stream number taken from the part of a
        /// ControlID before the slash. RegisterControl and SetValues use the indexer directly, so a
        /// ControlID must name one of these four stream keys.
        /// </summary>
        private Dictionary<int, ProfileControls> m_streamControls = new Dictionary<int, ProfileControls>() {
        { EncoderStreamsControlManager.S1, new ProfileControls() },
        { EncoderStreamsControlManager.S2, new ProfileControls() },
        { EncoderStreamsControlManager.S3, new ProfileControls() },
        { EncoderStreamsControlManager.S4, new ProfileControls() }};

        /// <summary>
        /// Response caches filled from AddValue during a load. Per-camera caches are keyed again by
        /// the descriptor sent with the read: the plain profile number, or the profile with the
        /// video coder ID in the high byte when the device keeps profiles per coder.
        /// </summary>
        private Dictionary<Camera, Dictionary<ushort, string>> m_mpeg4Names = new Dictionary<Camera, Dictionary<ushort, string>>();
        private Dictionary<Camera, Dictionary<ushort, uint>> m_mpeg4Resolution = new Dictionary<Camera, Dictionary<ushort, uint>>();
        private Dictionary<Camera, Dictionary<ushort, Byte>> m_refFramesPslice = new Dictionary<Camera, Dictionary<ushort, Byte>>();
        private Dictionary<Camera, Dictionary<ushort, uint>> m_frameSkipRatio = new Dictionary<Camera, Dictionary<ushort, uint>>();
        /// <summary>
        /// Raw base operation mode bytes per camera. IsCopyStream reads a 4-byte mode for a stream
        /// at an offset into this array.
        /// </summary>
        private Dictionary<Camera, Byte[]> m_baseOperationMode = new Dictionary<Camera, Byte[]>();
        /// <summary>
        /// GOP structure option lists per device. The entry is null when the answer was not a byte
        /// array, and GetGopValueMap treats null or malformed lists as an error.
        /// </summary>
        private Dictionary<IDevice, Byte[]> m_gopStructOpt = new Dictionary<IDevice, Byte[]>();
        /// <summary>
        /// Whether each device keeps profiles per video coder. Only the first CoderSpecificEncProf
        /// answer of a device is stored, and ProfilePerCoder is read wherever a descriptor is
        /// built.
        /// </summary>
        private Dictionary<IDevice, bool> m_profilePerCoder = new Dictionary<IDevice, bool>();
        private Dictionary<IDevice, uint> m_gopMaxLen = new Dictionary<IDevice, uint>();
        private Dictionary<Camera, uint> m_baseFrameRate = new Dictionary<Camera, uint>();
        private Dictionary<Camera, uint> m_videoInputFormat = new Dictionary<Camera, uint>();
        private Dictionary<Camera, Dictionary<ushort, uint>> m_coderOperationMode = new Dictionary<Camera, Dictionary<ushort, uint>>();
        private Dictionary<Camera, Dictionary<ushort, uint[]>> m_coderOperationModeOptions = new Dictionary<Camera, Dictionary<ushort, uint[]>>();
        private Dictionary<Camera, Dictionary<ushort, Byte[]>> m_bitrateOptimizaiton = new Dictionary<Camera, Dictionary<ushort, Byte[]>>();
        private Dictionary<IDevice, Byte[]> m_bitrateOptimizaitonOptions = new Dictionary<IDevice, Byte[]>();
        private Dictionary<Camera, EncoderStreamsControlManager.Resolution[]> m_mpeg4Resolutions = new Dictionary<Camera, EncoderStreamsControlManager.Resolution[]>();
        private Dictionary<IDevice, EncoderStreamsControlManager.BaseOperationModeType> m_baseOperationModeType = new Dictionary<IDevice, EncoderStreamsControlManager.BaseOperationModeType>();
        /// <summary>
        /// Encoder mode descriptions parsed from BaseOperationModeCapsVerbose and keyed by base
        /// mode ID. IsCopyStream looks up a camera's mode here to learn whether it copies another
        /// stream.
        /// </summary>
        private Dictionary<uint, EncModeDesc> m_encModeDesc = new Dictionary<uint, EncModeDesc>();
        /// <summary>
        /// Read or write errors on these opcodes are counted as answered in RWError instead of
        /// being reported. The single entry has the same value as BitRateOptimization.
        /// </summary>
        private OpCode[] AllwoedErrors = new OpCode[] { (OpCode)0xC370C30 };
        /// <summary>
        /// True while the master pushes loaded values into itself and its slaves. Index changes
        /// raised by that filling then do not make the slaves refresh a second time.
        /// </summary>
        private bool m_settingValues = false;
        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        /// <summary>
        /// Shared ClassInfo created on first request. Both factory delegates create a new
        /// EncoderProfile and ignore the passed attributes.
        /// </summary>
        protected static ClassInfo m_classInfo = null;
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new EncoderProfile();
        }
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("encoderprofile");
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;
        }
        /// <summary>
        /// Translates text in the EncoderProfile context. GopNames calls it while the instance
        /// fields are initialised.
        /// </summary>
        private static string tr(string text)
        {
            return Translator.Translate("EncoderProfile", text);
        }
        /// <summary>
        /// The managed control type is object, so a plain Object is assigned.
        /// </summary>
        public EncoderProfile()
        {
            m_control = new Object();
        }
        /// <summary>
        /// Resolved through the parent view on each access, so it reflects the parent's current
        /// devices and cameras.
        /// </summary>
        IIoTarget Target
        {
            get { return Info.IDynParentControl.IResourceView.Targets; }
        }
        /// <summary>
        /// Set by the master's RegisterControl when this instance is registered under the key
        /// Master. It stays null on the master itself.
        /// </summary>
        EncoderProfile m_master = null;
        /// <summary>
        /// Each cache property returns the master's dictionary when this instance is a slave,
        /// chaining through m_master. Slaves therefore read the data the master loaded without
        /// issuing reads of their own.
        /// </summary>
        Dictionary<IDevice, bool> ProfilePerCoder
        {
            get
            {
                if (m_master != null) { return m_master.ProfilePerCoder; }
                return m_profilePerCoder;
            }
        }
        /// <summary>
        /// Profile numbers 1 to 8, used as the low byte of each profile descriptor.
        /// </summary>
        readonly static ushort[] defaultProfiles = new ushort[] { 1, 2, 3, 4, 5, 6, 7, 8 };
        Dictionary<Camera, Dictionary<ushort, uint>> Mpeg4Resolution
        {
            get
            {
                if (m_master != null) { return m_master.Mpeg4Resolution; }
                return m_mpeg4Resolution;
            }
        }
        Dictionary<Camera, EncoderStreamsControlManager.Resolution[]> Mpeg4Resolutions
        {
            get
            {
                if (m_master != null) { return m_master.Mpeg4Resolutions; }
                return m_mpeg4Resolutions;
            }
        }
        Dictionary<Camera, uint> VideoInputFormat
        {
            get
            {
                if (m_master != null) { return m_master.VideoInputFormat; }
                return m_videoInputFormat;
            }
        }

        Dictionary<IDevice, EncoderStreamsControlManager.BaseOperationModeType> BaseOperationModeType
        {
            get
            {
                if (m_master != null) { return m_master.BaseOperationModeType; }
                return m_baseOperationModeType;
            }
        }
        Dictionary<Camera, Dictionary<ushort, Byte>> RefFramesPslice
        {
            get
            {
                if (m_master != null) { return m_master.RefFramesPslice; }
                return m_refFramesPslice;
            }
        }

        Dictionary<Camera, Dictionary<ushort, uint>> FrameSkipRatioValues
        {
            get
            {
                if (m_master != null) { return m_master.FrameSkipRatioValues; }
                return m_frameSkipRatio;
            }
        }
        Dictionary<Camera, Dictionary<ushort, Byte[]>> BitRateOptimizationValues
        {
            get
            {
                if (m_master != null) { return m_master.BitRateOptimizationValues; }
                return m_bitrateOptimizaiton;
            }
        }
        Dictionary<IDevice, Byte[]> BitRateOptimizationOptionsValues
        {
            get
            {
                if (m_master != null) { return m_master.BitRateOptimizationOptionsValues; }
                return m_bitrateOptimizaitonOptions;
            }
        }
        Dictionary<Camera, uint> BaseFrameRateVal
        {
            get
            {
                if (m_master != null) { return m_master.BaseFrameRateVal; }
                return m_baseFrameRate;
            }
        }
        Dictionary<IDevice, Byte[]> GopStructOptVal
        {
            get
            {
                if (m_master != null) { return m_master.GopStructOptVal; }
                return m_gopStructOpt;
            }
        }

        Dictionary<Camera, Dictionary<ushort, uint>> CoderOperationMode
        {
            get
            {
                if (m_master != null) { return m_master.CoderOperationMode; }
                return m_coderOperationMode;
            }
        }
        Dictionary<IDevice, uint> GopMaxLen
        {
            get
            {
                if (m_master != null) { return m_master.GopMaxLen; }
                return m_gopMaxLen;
            }
        }

        Dictionary<Camera, Byte[]> BaseOperationModeValues
        {
            get
            {
                if (m_master != null) { return m_master.BaseOperationModeValues; }
                return m_baseOperationMode;
            }
        }
        Dictionary<uint, EncModeDesc> EncModeDescValues
        {
            get
            {
                if (m_master != null) { return m_master.EncModeDescValues; }
                return m_encModeDesc;
            }
        }
        /// <summary>
        /// Instances registered under the key Master. The master fills them after a load, passes
        /// saving to them and tells them about profile index changes.
        /// </summary>
        List<EncoderProfile> Slaves = new List<EncoderProfile>();

        /// <summary>
        /// Reads the opcode once per target camera, using the camera ID as descriptor. Each request
        /// is tagged with the camera so AddValue can file the answer under it. Each answer raises
        /// ReceivedCount in AddValue or RWError, to set against the requests counted here.
        /// </summary>
        public void LoadVideoLineValue(OpCode opcode, object val = null)
        {
            foreach (var cam in Target.Cameras)
            {
                m_requestCount++;
                cam.Device.ReadDeviceValue(opcode, (ushort)cam.ID, val, RcpPlusValue.GetRcppDataType(opcode), new ValueOptions(this, cam));
            }
        }
        /// <summary>
        /// Reads the opcode from every target device once for each listed descriptor, with the
        /// given tag. For example, two devices and descriptors 1 and 2 give four reads.
        /// </summary>
        public void LoadDeviceValue(OpCode opcode, object tag, params ushort[] numDesc)
        {
            foreach (var device in Target.Devices)
            {
                foreach (var sd in numDesc)
                {
                    m_requestCount++;
                    device.ReadDeviceValue(opcode, sd, new ValueOptions(this, tag));
                }
            }
        }
        /// <summary>
        /// Only the master reads from devices. A slave reports its values as received at once and
        /// relies on the master's caches through the forwarding properties.
        /// </summary>
        public override void LoadValues()
        {
            if (m_master != null)
            {
                SendEventValueReceived();
                return;
            }
            // Caches are cleared before BeginLoad so answers from the previous load cannot mix
            // with the new ones.
            Reset();
            BeginLoad();

            // BitRateOptimizationOptions goes first because its answer in AddValue starts the
            // CoderSpecificEncProf read. That handler needs the options to decide whether to read
            // BitRateOptimization per profile. The GOP options use descriptor 1, and the other two
            // device reads use descriptor 0.
            LoadDeviceValue(BitRateOptimizationOptions, null, 0);
            LoadDeviceValue(GopStructOpt, null, 1);
            LoadDeviceValue(MaxGopLen, null, 0);
            // Read per camera, but AddValue files the answer under the device. The last camera of
            // a device to answer sets that device's value.
            LoadVideoLineValue(BaseOperationModeTypeReq);
            // If any target device reports SWVersionInt below 1808, the video input format is read
            // for every target camera, not only for that device's cameras.
            if (Target.Devices.Where((d) => d.SWVersionInt < 1808).Count() > 0)
            {
                LoadVideoLineValue(VidoInputFormat);
            }
            // Collects devices whose last target camera in this loop is virtual. A real camera
            // reads its own base frame rate and drops its device from the list. Each device left
            // afterwards gets one base frame rate read, from the first non-virtual camera in its
            // own camera collection.
            var TemporaryVirtualLines = new List<IDevice>();
            foreach (var cam in Target.Cameras)
            {
                if (cam.VirtualLine)
                {
                    if (!TemporaryVirtualLines.Contains(cam.Device))
                    {
                        TemporaryVirtualLines.Add(cam.Device);
                    }
                }
                else
                {
                    TemporaryVirtualLines.Remove(cam.Device);
                    m_requestCount++;
                    cam.Device.ReadDeviceValue(BaseFrameRate, (ushort)cam.ID, null, RcpPlusValue.GetRcppDataType(BaseFrameRate), new ValueOptions(this, cam));
                }
            }
            if (TemporaryVirtualLines.Count() > 0)
            {
                TemporaryVirtualLines = TemporaryVirtualLines.Distinct().ToList();
                foreach (var d in TemporaryVirtualLines)
                {
                    foreach (var c in d.Camera)
                    {
                        // Entries whose value is not a Camera are skipped, and the loop stops
                        // after the first real camera of the device.
                        if (c.Value is Camera == false)
                            continue;
                        var cam = (Camera)c.Value;
                        if (cam.VirtualLine == false)
                        {
                            m_requestCount++;
                            cam.Device.ReadDeviceValue(BaseFrameRate, (ushort)cam.ID, null, RcpPlusValue.GetRcppDataType(BaseFrameRate), new ValueOptions(this, cam));
                            break;
                        }
                    }
                }
            }
            // Resolution options, base operation mode and mode descriptions feed the resolution
            // map, IsCopyStream and SetValues.
            LoadVideoLineValue(EncProfileResolutionsOptions);
            LoadVideoLineValue(BaseOperationMode);
            LoadVideoLineValue(BaseOperationModeCapsVerbose);
            var devices = new ArrayList();
            foreach (var d in Target.Devices)
                devices.Add(d);
            // GetStreams gives the number of streams to cover. For each camera whose device runs
            // individual coder mode, the coder operation mode and its options are read for each
            // stream's video coder ID. The camera is the tag, so IsJpegStream can later look them
            // up by coder ID.
            var streams = DynLayoutTools.GetStreams(devices, null, null);
            foreach (var cam in Target.Cameras)
            {
                if (EncoderStreamsControlManager.GetIndividualCoderMode(cam.Device))
                {
                    for (int j = 1; j <= streams; ++j)
                    {
                        ushort coderId = cam.Device.GetVideoCoderId((ushort)cam.ID, j);
                        LoadDeviceValue(CoderOperationModeRead, cam, coderId);
                        LoadDeviceValue(CoderOperationModeOptions, cam, coderId);
                    }
                }
            }
            // Clears the lower bound that BitRateChanged raises to the target bitrate, so a bound
            // from the previous load does not limit the new maximum.
            foreach (var item in m_streamControls)
            {
                if (item.Value.MaxBitrate != null)
                    item.Value.MaxBitrate.SetAttribute("minval", "0");
            }
            EndLoad();
        }

        /// <summary>
        /// Only a slave writes. For each stream whose resolution or bitrate optimization control
        /// changed and parses, it writes the value to each cached camera that has an entry for the
        /// descriptor built from the control's profile index. The master only asks each slave to
        /// save.
        /// </summary>
        public override void SaveValues()
        {
            BeginSave();
            if (m_master != null)
            {
                foreach (var key1 in m_streamControls.Keys)
                {
                    IDynControl bc = m_streamControls[key1].BitrateOptimization;
                    byte baseValue;
                    if (bc != null && bc.IsValueChanged && byte.TryParse(bc.ValueString, out baseValue))
                    {
                        // GetProfile returns the control's IdIndex, or -1 when there is no control
                        // or index control.
                        int key = GetProfile(bc);
                        if (key == -1) continue;
                        foreach (var opt in BitRateOptimizationValues)
                        {
                            // Example: profile 2 on a per-coder device whose camera maps stream 1
                            // to coder 3 gives 2 | 3 << 8 = 0x0302 = 770. On a shared-profile
                            // device the descriptor is just 2.
                            ushort tempValue = (ushort)key;
                            bool perCoder;
                            if (ProfilePerCoder.TryGetValue(opt.Key.Device, out perCoder) && perCoder)
                                tempValue |= (ushort)(opt.Key.Device.GetVideoCoderId((ushort)opt.Key.ID, key1) << 8);
                            Byte[] optVal;
                            // Cameras without a cached entry for this descriptor are skipped, so
                            // only parameters that were read get written.
                            if (!opt.Value.TryGetValue(tempValue, out optVal)) continue;
                            // Only the first byte is replaced, and the rest of the cached array
                            // goes back unchanged. Because the array is changed in place, the
                            // cache now holds the written value.
                            optVal[0] = baseValue;
                            m_requestCount++;
                            opt.Key.Device.WriteDeviceValue(BitRateOptimization + 1, tempValue, optVal, new ValueOptions(this));
                        }
                    }
                    IDynControl res1 = m_streamControls[key1].Resolution;
                    uint resoltuionValue;
                    if (res1 != null && res1.IsValueChanged && uint.TryParse(res1.ValueString, out resoltuionValue))
                    {
                        int key = GetProfile(res1);
                        if (key == -1) continue;
                        foreach (var res in Mpeg4Resolution)
                        {
                            ushort tempValue = (ushort)key;
                            bool perCoder;
                            if (ProfilePerCoder.TryGetValue(res.Key.Device, out perCoder) && perCoder)
                                tempValue |= (ushort)(res.Key.Device.GetVideoCoderId((ushort)res.Key.ID, key1) << 8);
                            uint optVal;
                            if (!res.Value.TryGetValue(tempValue, out optVal)) continue;
                            m_requestCount++;
                            // The cache is updated before the write, so value maps built later
                            // show the new resolution.
                            res.Value[tempValue] = resoltuionValue;
                            res.Key.Device.WriteDeviceValue(MPEG4Resolution + 1, tempValue, resoltuionValue, new ValueOptions(this));
                        }
                    }
                }
            }
            else
            {
                foreach (var s in Slaves)
                    s.SaveValues();
            }
            EndSave();
        }

        /// <summary>
        /// Ignored while frozen. When every request has been saved without a read/write error, the
        /// change flags of this control and of each registered stream control are cleared before
        /// the saved event.
        /// </summary>
        protected override void CheckSaveStatus()
        {
            if (State == ControlState.Freeze)
                return;

            if (!ReadWriteError && (SavedCount == RequestCount))
            {
                IsValueChanged = false;
                foreach (var streamCtrl in m_streamControls)
                {
                    foreach (var c in streamCtrl.Value.All)
                    {
                        if (c != null)
                            c.IsValueChanged = false;
                    }
                }
                SendEventValueSaved();
            }
        }

        /// <summary>
        /// Handles CoderSpecificEncProf for one device and issues its per-profile reads. Bitrate
        /// optimization values are read only when that device's cached options exist and start with
        /// a byte above 0, which is why the options are loaded first.
        /// </summary>
        private void ResponseCoderSpecificEncProf(Camera cam, object val, ValueOptions vo)
        {
            bool baseFrameRateControl = false;
            if (BitRateOptimizationOptionsValues != null && BitRateOptimizationOptionsValues.Count > 0)
            {
                Byte[] value;
                if (BitRateOptimizationOptionsValues.TryGetValue(vo.Device, out value) && value != null && value.Length > 0 && value[0] > 0)
                {
                    baseFrameRateControl = true;
                }
            }
            // The answer is converted to the per-coder flag. A later answer from the same device
            // does not replace the stored flag, but it still issues reads.
            bool perCoder = Convert.ToBoolean(val);
            if (!ProfilePerCoder.ContainsKey(vo.Device))
                ProfilePerCoder.Add(vo.Device, perCoder);

            // Shared profiles: the descriptor is the profile number and the requests carry no
            // camera tag. The response handlers then copy each answer to every camera of the
            // device.
            if (!perCoder)
            {
                foreach (var prof in defaultProfiles)
                {
                    m_requestCount++;
                    vo.Device.ReadDeviceValue(MPEG4Names, prof, new ValueOptions(this));
                    m_requestCount++;
                    vo.Device.ReadDeviceValue(MPEG4Resolution, prof, new ValueOptions(this));
                    m_requestCount++;
                    vo.Device.ReadDeviceValue(FrameSkipRatio, prof, new ValueOptions(this));
                    m_requestCount++;
                    vo.Device.ReadDeviceValue(RefFramesPSliceMax, prof, new ValueOptions(this));
                    if (baseFrameRateControl)
                    {
                        m_requestCount++;
                        vo.Device.ReadDeviceValue(BitRateOptimization, prof, new ValueOptions(this));
                    }
                }
            }
            else
            {
                // Per-coder profiles: each stream and each camera of the device is read with its
                // own coder ID in the high byte. For example, profile 5 on coder 1 gives 5 | 1 <<
                // 8 = 261.
                foreach (var streamCtrl in m_streamControls)
                {
                    foreach (var cami in vo.Device.Camera)
                    {
                        ushort coderId = vo.Device.GetVideoCoderId((ushort)cami.Key, streamCtrl.Key);
                        foreach (var prof in defaultProfiles)
                        {
                            ushort tempValue = (ushort)(prof | (coderId << 8));
                            m_requestCount++;
                            vo.Device.ReadDeviceValue(MPEG4Names, tempValue, new ValueOptions(this, cami));
                            m_requestCount++;
                            vo.Device.ReadDeviceValue(MPEG4Resolution, tempValue, new ValueOptions(this, cami));
                            m_requestCount++;
                            vo.Device.ReadDeviceValue(FrameSkipRatio, tempValue, new ValueOptions(this, cami));
                            m_requestCount++;
                            vo.Device.ReadDeviceValue(RefFramesPSliceMax, prof, new ValueOptions(this, cami));
                            if (baseFrameRateControl)
                            {
                                m_requestCount++;
                                vo.Device.ReadDeviceValue(BitRateOptimization, tempValue, new ValueOptions(this, cami));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the resolution list decoded by GetResolutions for the tagged camera. An untagged
        /// or non-byte answer sets ReadWriteError instead.
        /// </summary>
        private void ResponseEncProfileResolutionsOptions(Camera cam, object val, ValueOptions vo)
        {
            Byte[] b = val as Byte[];
            if (b == null || cam == null)
            {
                ReadWriteError = true;
                return;
            }
            m_mpeg4Resolutions[cam] = EncoderStreamsControlManager.GetResolutions(b).ToArray();
        }

        /// <summary>
        /// Splits the answer into 32-bit values of four bytes each; a 12-byte answer yields three
        /// values. The array is stored under the camera and the coder ID used as descriptor.
        /// </summary>
        private void RespCoderOperationModeOptions(ushort numDescr, Camera cam, object val, ValueOptions vo)
        {
            Byte[] b = val as Byte[];
            if (b == null || cam == null)
            {
                ReadWriteError = true;
                return;
            }
            if (!m_coderOperationModeOptions.ContainsKey(cam))
                m_coderOperationModeOptions[cam] = new Dictionary<ushort, uint[]>();
            uint[] arr = new uint[b.Length / 4];
            for (int i = 0; i < b.Length; i += 4)
                arr[i >> 2] = (uint)BinUtil.Parsers[DataType.UInt32](new ArraySegment<byte>(b, i, 4));
            m_coderOperationModeOptions[cam][numDescr] = arr;
        }

        /// <summary>
        /// An untagged answer is a profile-wide value, so the same array is stored for every camera
        /// of the answering device. A tagged answer is stored only for that camera. The array
        /// reference is shared, so SaveValues changing its first byte changes it for each camera
        /// holding it.
        /// </summary>
        private void RespBitRateOptimization(ushort numDescr, Camera cam, object val, ValueOptions vo)
        {
            Byte[] b = val as Byte[];
            if (b == null)
            {
                ReadWriteError = true;
                return;
            }
            if (cam == null)
            {
                foreach (var item in vo.Device.Camera.Values.Cast<Camera>())
                {
                    if (!m_bitrateOptimizaiton.ContainsKey(item))
                        m_bitrateOptimizaiton[item] = new Dictionary<ushort, Byte[]>();
                    m_bitrateOptimizaiton[item][numDescr] = b;
                }
            }
            else
            {
                if (!m_bitrateOptimizaiton.ContainsKey(cam))
                    m_bitrateOptimizaiton[cam] = new Dictionary<ushort, Byte[]>();
                m_bitrateOptimizaiton[cam][numDescr] = b;
            }
        }
        /// <summary>
        /// Stores the options per answering device. An answer without a device is dropped without
        /// setting ReadWriteError.
        /// </summary>
        private void RespBitRateOptimizationOptions(ushort numDescr, object val, ValueOptions vo)
        {
            Byte[] b = val as Byte[];
            if (b == null)
            {
                ReadWriteError = true;
                return;
            }

            if (vo.Device == null)
                return;

            m_bitrateOptimizaitonOptions[vo.Device] = b;
        }
        /// <summary>
        /// Same fan-out rule as RespBitRateOptimization. The value must be a boxed byte, because
        /// the unboxing cast throws for any other type.
        /// </summary>
        private void RespPsliceMax(ushort numDescr, Camera cam, object val, ValueOptions vo)
        {
            if (cam == null)
            {
                foreach (var item in vo.Device.Camera.Values.Cast<Camera>())
                {
                    if (!m_refFramesPslice.ContainsKey(item))
                        m_refFramesPslice[item] = new Dictionary<ushort, byte>();
                    m_refFramesPslice[item][numDescr] = (byte)val;
                }
            }
            else
            {
                if (!m_refFramesPslice.ContainsKey(cam))
                    m_refFramesPslice[cam] = new Dictionary<ushort, byte>();
                m_refFramesPslice[cam][numDescr] = (byte)val;
            }
        }
        /// <summary>
        /// Parses a 4-byte header followed by 36-byte entries, with the entry count taken from the
        /// length. For example, 76 bytes give (76 - 4) / 36 = 2 entries, and a trailing partial
        /// entry is ignored. The first description seen for a base mode ID is kept.
        /// </summary>
        private void AddEncModeDesc(byte[] response)
        {
            if (response == null)
                return;
            var count = ConvertArray.ToUInt32(response, 0);
            var entries = (response.Length - 4) / 36;
            for (int i = 0; i < entries; i++)
            {
                EncModeDesc desc = new EncModeDesc(new ArraySegment<byte>(response, 4 + i * 36, 36));
                if (!m_encModeDesc.ContainsKey(desc.EncBaseModeId))
                {
                    m_encModeDesc.Add(desc.EncBaseModeId, desc);
                }
            }
        }

        /// <summary>
        /// Names are converted with UnicodeConverter.DefaultToUTF8 and filed per camera with the
        /// same fan-out rule as the other profile answers. The value must be a string for the cast.
        /// </summary>
        private void RespMPEG4Names(ushort numDescr, Camera cam, object val, ValueOptions vo)
        {
            if (cam == null)
            {
                foreach (var item in vo.Device.Camera.Values.Cast<Camera>())
                {
                    if (!m_mpeg4Names.ContainsKey(item))
                        m_mpeg4Names[item] = new Dictionary<ushort, string>();
                    m_mpeg4Names[item][numDescr] = UnicodeConverter.DefaultToUTF8((string)val);
                }
            }
            else
            {
                if (!m_mpeg4Names.ContainsKey(cam))
                    m_mpeg4Names[cam] = new Dictionary<ushort, string>();
                m_mpeg4Names[cam][numDescr] = UnicodeConverter.DefaultToUTF8((string)val);
            }
        }

        /// <summary>
        /// Convert throws on unconvertible or out-of-range input, such as a negative number or an
        /// unparsable string. That case returns false with result 0.
        /// </summary>
        private bool TryConvertUInt(object val, out uint result)
        {
            result = 0;
            if (val == null)
                return false;
            try
            {
                result = Convert.ToUInt32(val);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same pattern; a value such as 70000 does not fit in 16 bits and gives false.
        /// </summary>
        private bool TryConvertUInt16(object val, out ushort result)
        {
            result = 0;
            if (val == null)
                return false;
            try
            {
                result = Convert.ToUInt16(val);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same pattern; values above 255 give false.
        /// </summary>
        private bool TryConvertByte(object val, out byte result)
        {
            result = 0;
            if (val == null)
                return false;
            try
            {
                result = Convert.ToByte(val);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shared filing for uint profile answers: untagged answers go to every camera of the
        /// device and tagged ones to that camera. The camera's inner dictionary is created even
        /// when the value does not convert, so a camera can be present with no entry for the
        /// descriptor.
        /// </summary>
        private void OnResponseUint(Dictionary<Camera, Dictionary<ushort, uint>> dict, ushort numDescr, Camera cam, object val, ValueOptions vo)
        {
            if (cam == null)
            {
                foreach (var item in vo.Device.Camera.Values.Cast<Camera>())
                {
                    if (!dict.ContainsKey(item))
                        dict[item] = new Dictionary<ushort, uint>();
                    uint result;
                    if (TryConvertUInt(val, out result))
                        dict[item][numDescr] = result;
                }
            }
            else
            {
                if (!dict.ContainsKey(cam))
                    dict[cam] = new Dictionary<ushort, uint>();
                uint result;
                if (TryConvertUInt(val, out result))
                    dict[cam][numDescr] = result;
            }
        }

        /// <summary>
        /// Files one device response. The control ID is parsed into opcode and descriptor, with the
        /// descriptor defaulting to 1, and the camera comes from the request tag when it is a
        /// Camera. ReceivedCount is raised for every parsed response, unknown opcodes included, and
        /// CheckReceiveStatus runs after the value is stored.
        /// </summary>
        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            uint code = 0;
            ushort numDescr = 1;
            // Responses are dropped without being counted while frozen, with a null value, or with
            // an ID that does not parse.
            if (State == ControlState.Freeze || val == null || String.IsNullOrEmpty(id) || !RcpPlusValue.ParseControlId(id, ref code, ref numDescr))
                return;

            Camera cam = null;
            if (vo.Tag != null && vo.Tag is Camera)
                cam = vo.Tag as Camera;

            ReceivedCount++;
            switch (code)
            {
                case 0xC370C30: //bitRateOptimization
                    RespBitRateOptimization(numDescr, cam, val, vo);
                    break;
                // After the options are stored, CoderSpecificEncProf is requested with descriptor
                // 0 from every target device, which continues the load chain.
                case 0xC490C30:
                    RespBitRateOptimizationOptions(numDescr, val, vo);
                    LoadDeviceValue(CoderSpecificEncProf, null, 0);
                    break;
                case 0x6280130: //refFramesPSliceMax
                    RespPsliceMax(numDescr, cam, val, vo);
                    break;
                case 0xC9B0830:
                    ResponseCoderSpecificEncProf(cam, val, vo);
                    break;
                case 0xC990C30: //encProfileResolutionsOptions
                    ResponseEncProfileResolutionsOptions(cam, val, vo);
                    break;
                case 0xCA30C30:
                    RespCoderOperationModeOptions(numDescr, cam, val, vo);
                    break;
                // Filed per device, not per camera. A missing device or an unconvertible value
                // sets ReadWriteError.
                case 0xC950830:
                    {
                        ushort nVal;
                        if (vo.Device != null && TryConvertUInt16(val, out nVal))
                            m_baseOperationModeType[vo.Device] = (EncoderStreamsControlManager.BaseOperationModeType)nVal;
                        else
                            ReadWriteError = true;
                    }
                    break;
                // Needs the camera tag. The value is filed under the coder ID descriptor that
                // LoadValues used.
                case 0xA9C0830: //codingmode RCP_OPERATING_MODE_CODER opcode
                    {
                        if (cam == null)
                        {
                            ReadWriteError = true;
                            break;
                        }
                        if (!m_coderOperationMode.ContainsKey(cam))
                            m_coderOperationMode[cam] = new Dictionary<ushort, uint>();

                        uint nVal;
                        if (TryConvertUInt(val, out nVal))
                            m_coderOperationMode[cam][numDescr] = nVal;
                        else
                            ReadWriteError = true;
                    }
                    break;
                case 0xBEF0C30: //gop structure options
                    if (vo.Device != null)
                    {
                        m_gopStructOpt[vo.Device] = val as Byte[];
                    }
                    else
                        ReadWriteError = true;
                    break;
                case 0x6021030:
                    RespMPEG4Names(numDescr, cam, val, vo);
                    break;
                case 0x6080830:
                    OnResponseUint(m_mpeg4Resolution, numDescr, cam, val, vo);
                    break;
                case 0x6060830:
                    OnResponseUint(m_frameSkipRatio, numDescr, cam, val, vo);
                    break;
                case 0x5040830:
                    {
                        uint nVal;
                        if (cam != null && TryConvertUInt(val, out nVal))
                            m_videoInputFormat[cam] = nVal;
                        else
                            ReadWriteError = true;
                    }
                    break;
                // Video input format and base frame rate need the camera tag, while max GOP length
                // is filed per device; otherwise ReadWriteError is set.
                case 0xAD60830:
                    {
                        uint nVal;
                        if (cam != null && TryConvertUInt(val, out nVal))
                            m_baseFrameRate[cam] = nVal;
                        else
                            ReadWriteError = true;
                    }
                    break;
                case 0xB9D0830: //max GOP len
                    {
                        uint nVal;
                        if (vo.Device != null && TryConvertUInt(val, out nVal))
                            m_gopMaxLen[vo.Device] = nVal;
                        else
                            ReadWriteError = true;
                    }
                    break;
                // Only byte-array answers are kept; other answers are counted but not stored.
                case 0xAD30C30://BaseOperationMode
                    if (val is byte[])
                        m_baseOperationMode[cam] = val as byte[];
                    break;
                case 0xC7C0C30://BaseOperationModeCapsVerbose
                    if (val is byte[])
                    {
                        AddEncModeDesc(val as byte[]);
                    }
                    break;
            }
            CheckReceiveStatus();
        }

        /// <summary>
        /// Clears the caches listed here and then resets the base state. LoadValues calls it only
        /// on the master, so slaves keep reading fresh master data.
        /// </summary>
        public override void Reset()
        {
            m_mpeg4Names.Clear();
            m_mpeg4Resolution.Clear();
            m_frameSkipRatio.Clear();
            m_baseOperationMode.Clear();
            m_gopStructOpt.Clear();
            m_profilePerCoder.Clear();
            m_gopMaxLen.Clear();
            m_baseFrameRate.Clear();
            m_videoInputFormat.Clear();
            m_coderOperationMode.Clear();
            m_coderOperationModeOptions.Clear();
            m_bitrateOptimizaiton.Clear();
            m_mpeg4Resolutions.Clear();
            m_baseOperationModeType.Clear();
            m_refFramesPslice.Clear();
            m_encModeDesc.Clear();
            base.Reset();
        }

        /// <summary>
        /// After a master load, fills the master first and then each slave. A slave's own load
        /// completion does nothing here.
        /// </summary>
        protected override void OnValuesLoaded()
        {
            if (m_master == null)
            {
                m_settingValues = true;
                SetValuesForRegistredControls();
                foreach (var s in Slaves)
                    s.SetValuesForRegistredControls();
                m_settingValues = false;
            }
        }

        /// <summary>
        /// Errors on opcodes in AllwoedErrors count as answered, and then the load or save
        /// completion check runs depending on state. Other errors go to the base handler. The error
        /// message is added once to each distinct parent of the registered controls, including
        /// controls registered in slave instances.
        /// </summary>
        public override void RWError(string id, ValueOptions vo)
        {
            if (State == ControlState.Freeze)
                return;

            uint code = 0;
            ushort numDescr = 1;
            if (!String.IsNullOrEmpty(id) && RcpPlusValue.ParseControlId(id, ref code, ref numDescr) &&
                AllwoedErrors.Contains((OpCode)code))
            {
                ReceivedCount++;
                if (State == ControlState.Loading)
                    CheckReceiveStatus();
                else
                    CheckSaveStatus();
                return;
            }

            base.RWError(id, vo);
            List<IDynControl> list = new List<IDynControl>();
            foreach (IDynControl iDyn in m_registeredControlsByKey.Values)
            {
                list.Add(iDyn.ParentControl);
                var slave = iDyn as EncoderProfile;
                if (slave != null)
                {
                    foreach (IDynControl slaveDyn in slave.m_registeredControlsByKey.Values)
                        list.Add(slaveDyn.ParentControl);
                }
            }
            foreach (var i in list.Distinct())
                i.AddErrorMessage(vo.ErrorMessage);
        }

        // registered controls are got as soon as parents are created, so we dont need onWindowsCreated
        // just update controls based on current state
        private void SetValuesForRegistredControls()
        {
            // Per-coder flags that disagree, or no flags at all, cannot be shown. The message is
            // added while the current state is kept, each distinct parent of the stream controls
            // gets the group error, and no values are set.
            if (ProfilePerCoder.Values.Distinct().Count() != 1)
            {
                var state = State;
                AddErrorMessage(tr("Selection not supported"));
                SetState(state);
                List<IDynControl> list = new List<IDynControl>();
                foreach (var st in m_streamControls)
                {
                    foreach (var id in st.Value.All)
                    {
                        if (id != null && id.ParentControl != null)
                            list.Add(id.ParentControl);
                    }
                }

                foreach (var i in list.Distinct())
                {
                    SetErrorMessageInGroup(i);
                }
                return;
            }
            // When every device keeps profiles per coder, stream controls target video inputs and
            // carry their stream number so they address the right coder.
            if (ProfilePerCoder.Values.All(x => x))
            {
                foreach (var streamCtrl in m_streamControls)
                {
                    foreach (var c in streamCtrl.Value.All)
                    {
                        if (c != null)
                        {
                            c.TargetMode = TargetMode.VideoInputs;
                            c.Info.StreamID = streamCtrl.Key;
                        }
                    }
                }
            }
            // Builds one string per registered attribute. ProfilesVM gets the profile list, and
            // stream controls get a map or flag chosen by the key. The attribute is set to an
            // empty string when nothing was built or when GetGopValueMap reported multiple or
            // error.
            foreach (var aiPair in m_registredAttibutesByKey)
            {
                if (aiPair.Value != null)
                {
                    foreach (var ai in aiPair.Value)
                    {

                        StringBuilder sb = new StringBuilder();
                        bool multiple = false, error = false;
                        if (aiPair.Key == ProfilesVM)
                        {
                            // In per-coder mode, each stream control without a FixedIndexControl
                            // gets one created with -1.
                            if (ProfilePerCoder.Values.All(x => x))
                            {
                                foreach (var streamCtrl in m_streamControls)
                                {
                                    foreach (var c in streamCtrl.Value.All)
                                    {
                                        FixedIndexControl fic = c.IndexCtrl as FixedIndexControl;
                                        if (fic == null)
                                            c.IndexCtrl = fic = new FixedIndexControl(-1);
                                    }
                                }
                            }
                            if (ProfilePerCoder.Values.Distinct().Count() != 1)
                            {
                                foreach (var prof in defaultProfiles)
                                {
                                    if (sb.Length > 0)
                                        sb.Append("|");
                                    string nameVal = String.Format(EncoderStreamsControlManager.profileN, prof);
                                    sb.Append(String.Format("{0}={1}: {2}", prof, prof, nameVal));
                                }
                            }
                            // Appends entries such as 1=name|2=name for the eight profiles.
                            GetProfiles(sb);
                        }
                        var ctrl = ai.TargetIDynControl;
                        ushort stream;
                        if (TryGetStream(ctrl, out stream))
                        {
                            switch (aiPair.Key)
                            {
                                case GopStructureVM:
                                    // The GOP control becomes read-only ("true") when only one
                                    // option is common to all devices, or when not all devices
                                    // answered.
                                    int gopsMax = GetGopValueMap(sb, out multiple, out error);
                                    ctrl.SetAttribute("readonly", (gopsMax == 1).ToString().ToLower());
                                    break;
                                case FrameRateVM:
                                    GetFrameRateValueMap(sb, stream);
                                    break;
                                case ResolutionVM:
                                    {
                                        // A copy stream shows the resolution of stream 1 under
                                        // stream 1's profile.
                                        ushort streamID = stream;
                                        int profile = GetProfile(ctrl);
                                        bool isJPEG;
                                        if (IsCopyStream(stream, out isJPEG))
                                        {
                                            streamID = 1;
                                            profile = GetProfile(m_streamControls[1].Resolution);
                                        }
                                        string resolutionValueMap = EncoderStreamsControlManager.GetResolutionValueMap(streamID, profile, Target, Mpeg4Resolution, Mpeg4Resolutions, VideoInputFormat, BaseOperationModeType, ProfilePerCoder);
                                        sb.Append(resolutionValueMap);
                                    }
                                    break;
                                case IFrameDistVM:
                                    GetIFramedistValueMap(sb, stream);
                                    break;
                                case SDResInfo:
                                    // True only when every device answered
                                    // BaseOperationModeTypeReq and each type is below 2; it is
                                    // appended as True or False.
                                    bool msdrp = BaseOperationModeType.Count == Target.Devices.Count() &&
                                                 BaseOperationModeType.Values.All((x) => ((ushort)x) < 2);
                                    sb.Append(msdrp);
                                    break;
                                case EnhancedPredictionVisible:
                                    // True only when every target camera has cached reference
                                    // frame values and none of them is 0.
                                    bool config4Active = RefFramesPslice.Count == Target.Cameras.Count() && RefFramesPslice.Values.All((x) => x.Values.All((y) => y != 0));
                                    sb.Append(config4Active);
                                    break;
                                default:
                                    sb.Append(Get(aiPair.Key, stream));
                                    break;
                            }
                        }

                        // Multiple or error from the GOP map clears the attribute rather than
                        // showing a partial list.
                        string val = string.Empty;
                        if (sb.Length != 0 && !multiple && !error)
                            val = sb.ToString();
                        ai.TargetIDynControl.SetAttribute(ai.AttributeName, val);
                    }
                }
            }

            SetValues();
        }
        /// <summary>
        /// Returns -1 for a null control or one without an index control; otherwise returns its
        /// IdIndex.
        /// </summary>
        private int GetProfile(IDynControl control)
        {
            if (control == null)
                return -1;
            if (control.IndexCtrl == null)
                return -1;
            return control.IndexCtrl.IdIndex;
        }
        /// <summary>
        /// Returns false with -1 for a null control; otherwise the result is int.TryParse of its
        /// text, which leaves 0 on failure.
        /// </summary>
        private bool TryGetInt(IDynControl control, out int value)
        {
            value = -1;
            if (control == null)
                return false;
            return int.TryParse(control.ValueString, out value);
        }
        /// <summary>
        /// Applies cached values to each stream group. It picks the resolution, feeds bitrate
        /// optimization, decides visibility and disabling from the JPEG, copy and feature flags,
        /// and refreshes dependent limits. It runs after a load and after each profile index
        /// change.
        /// </summary>
        private void SetValues()
        {
            List<IDynTableLayoutPanel> listOfGroups = new List<IDynTableLayoutPanel>();
            foreach (var streamCtrl in m_streamControls)
            {
                foreach (var c in streamCtrl.Value.All)
                {
                    if (c != null && c.Info.TableLayoutPanel != null)
                        listOfGroups.Add(c.Info.TableLayoutPanel);
                }
                bool isMultiple = false;
                // isMultiple means the JPEG state could not be decided for all cameras, and every
                // control of the stream is then hidden below.
                var isJPEG = IsJpegStream((ushort)streamCtrl.Key, out isMultiple);
                bool isCopyMultiple;
                // An undecided copy state is treated as copy, which disables the stream's controls
                // further down.
                var isCopy = IsCopyStream((ushort)streamCtrl.Key, out isCopyMultiple);
                isCopy = isCopy | isCopyMultiple;

                // Same conditions as the SDResInfo and EnhancedPredictionVisible attributes.
                bool msdrp = BaseOperationModeType.Count == Target.Devices.Count() &&
                             BaseOperationModeType.Values.All((x) => ((ushort)x) < 2);

                bool config4Active = RefFramesPslice.Count == Target.Cameras.Count() && RefFramesPslice.Values.All((x) => x.Values.All((y) => y != 0));
                isCopy = isCopy | isCopyMultiple;
                if (streamCtrl.Value.Resolution != null)
                {
                    var resolutionControl = streamCtrl.Value.Resolution;
                    int streamID = streamCtrl.Key;
                    int profile = GetProfile(resolutionControl);
                    // As in the resolution map, a copy stream uses stream 1 and stream 1's
                    // profile.
                    if (isCopy)
                    {
                        streamID = 1;
                        profile = GetProfile(m_streamControls[1].Resolution);
                    }
                    // Without a profile index the resolution control stays disabled. A multiple
                    // value from GetResolution, or an undecided copy state, shows as multiple
                    // instead of a value.
                    if (profile != -1)
                    {
                        bool isMultipleValue;
                        bool isAlwaysDisabled;
                        string val = EncoderStreamsControlManager.
                            GetResolution(streamID, profile, Mpeg4Resolution, null, BaseOperationModeType, Target, out isMultipleValue, out isAlwaysDisabled, ProfilePerCoder);
                        resolutionControl.AlwaysDisabled = isAlwaysDisabled;
                        if (isMultipleValue || isCopyMultiple)
                            resolutionControl.MultipleValue = true;
                        else
                            resolutionControl.ValueString = val;
                    }
                    else
                    {
                        resolutionControl.AlwaysDisabled = true;
                    }
                }
                var listOfControls = streamCtrl.Value.All.ToList();
                if (streamCtrl.Value.BitrateOptimization != null)
                {
                    var bitRateControl = streamCtrl.Value.BitrateOptimization;
                    int profile = GetProfile(bitRateControl);
                    // A profile index of 0 or -1 leaves an I/O error message on the control.
                    if (profile > 0)
                    {

                        // The control stays in the visible list only when the first cached
                        // device's options start with a byte above 0. Only that one device is
                        // checked.
                        var ops = BitRateOptimizationOptionsValues;
                        bool bioControl = true;
                        if (ops != null && ops.Values != null)
                        {
                            var op = ops.Values.FirstOrDefault();
                            if (op != null && op.Length > 0 && op[0] > 0)
                            {
                                bioControl = false;
                            }
                        }
                        if (bioControl) //code.faq: in sw >= 1838 user need to have option allowed
                        {
                            listOfControls.Remove(bitRateControl);
                        }
                        else
                        {
                            // The control is reset and given a RequestCount equal to the number of
                            // cached cameras. It is then fed the first byte of each cached array
                            // for the descriptor, and a missing descriptor hides the control.
                            var values = BitRateOptimizationValues;
                            bitRateControl.Reset();

                            bitRateControl.RequestCount = values.Values.Count();
                            foreach (var val in values)
                            {
                                // Cameras that are cached but not in the current target are
                                // skipped.
                                int camID = -1;
                                foreach (var Cam in Target.Cameras)
                                {
                                    if (Cam.ID == val.Key.ID)
                                    {
                                        camID = Cam.ID;
                                        break;
                                    }
                                }
                                if (camID >= 0)
                                {
                                    bool perCoder;
                                    if (ProfilePerCoder.TryGetValue(val.Key.Device, out perCoder) && perCoder)
                                    {
                                        ushort coderId = val.Key.Device.GetVideoCoderId((ushort)camID, streamCtrl.Key);
                                        // The descriptor combines the profile with the camera's
                                        // coder ID for this stream, as in SaveValues.
                                        ushort tempValue = (ushort)(profile | (coderId << 8));
                                        foreach (var v in values.Values)
                                        {
                                            Byte[] str;
                                            if (v.TryGetValue(tempValue, out str))
                                                bitRateControl.AddValue(string.Empty, str[0]);
                                            else
                                                listOfControls.Remove(bitRateControl);
                                        }
                                    }
                                    else
                                    {
                                        foreach (var v in values.Values)
                                        {
                                            Byte[] str;
                                            if (v.TryGetValue(((ushort)profile), out str))
                                                bitRateControl.AddValue(string.Empty, str[0]);
                                            else
                                                listOfControls.Remove(bitRateControl);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        bitRateControl.AddErrorMessage(tr("I/O error"));
                    }
                }
                // The info control needs the msdrp condition, and the enhanced prediction control
                // needs config4Active.
                if (!msdrp)
                    listOfControls.Remove(streamCtrl.Value.Info);
                if (!config4Active)
                    listOfControls.Remove(streamCtrl.Value.EnhancedPrediction);

                // Order matters. An undecided JPEG state hides everything, and JPEG keeps only
                // name, resolution, maximum bitrate and frame rate. Only a copy stream that is
                // neither undecided nor JPEG disables all its controls.
                if (isMultiple)
                {
                    listOfControls.Clear();
                }
                else if (isJPEG)
                {
                    listOfControls = new List<IDynControl> {
                             streamCtrl.Value.ProfileName,
                             streamCtrl.Value.Resolution,
                             streamCtrl.Value.MaxBitrate,
                             streamCtrl.Value.FrameRate
                    };
                    if (streamCtrl.Value.MaxBitrate != null)
                    {
                        streamCtrl.Value.MaxBitrate.Info.Label = tr("Maximum jpeg bit rate");
                        // For JPEG, the maximum bitrate is relabelled and pointed at another
                        // parameter ID.
                        streamCtrl.Value.MaxBitrate.Info.ID = "rcpp:061D0830n1";
                    }
                }
                else if (isCopy)
                {
                    foreach (var c in streamCtrl.Value.All)
                    {
                        if (c != null)
                        {
                            c.AlwaysDisabled = true;
                        }
                    }
                }

                // Visibility follows listOfControls, so any control removed from it above is
                // hidden.
                foreach (var i in streamCtrl.Value.All)
                    i.Visible = listOfControls.Contains(i);
                // A copy stream shows "Copy Stream 1" as the name status; other streams pass null.
                if (streamCtrl.Value.ProfileName != null)
                    streamCtrl.Value.ProfileName.SetStatus(ControlStatus.Default, isCopy ? tr("Copy Stream 1") : null, null);

                // The bitrate lower bound is refreshed for each stream, but target bitrate and
                // frame rate enabling are skipped for copy streams.
                BitRateChanged(streamCtrl.Value.TargetBitrate);
                if (!isCopy)
                {
                    SetTargetBitreteEnabled(streamCtrl.Value.TargetBitrate);
                    SetFramerateEnabled(streamCtrl.Value.GopStructure);
                }

                OnFpsChanges(streamCtrl.Value.FrameRate);
            }
            // Group headers stay visible only when every device keeps profiles per coder.
            if (!ProfilePerCoder.Values.All(x => x))
            {
                foreach (var headerTable in listOfGroups.Distinct())
                    headerTable.HeaderVisible = false;
            }
        }

        /// <summary>
        /// Reads the stream number from a ControlID of the form number/name; "2/FrameRate" gives 2.
        /// Any other form returns false with -1.
        /// </summary>
        private bool TryGetStreamID(IDynControl iDynControl, out int streamID)
        {
            streamID = -1;
            if (!String.IsNullOrEmpty(iDynControl.Info.ControlID))
            {
                string[] split = iDynControl.Info.ControlID.Split("/".ToCharArray());
                int value;
                if (split.Length == 2 && int.TryParse(split[0], out value))
                {
                    streamID = value;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A stream control fills its slot in that stream's ProfileControls when registered with no
        /// attribute name or as id or id2, and gets the handler for that slot. Each handler is
        /// removed before it is added, so registering twice does not subscribe twice.
        /// </summary>
        public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            if (String.IsNullOrEmpty(key))
                key = GetKey(iDynControl);

            int streamID;
            if (TryGetStreamID(iDynControl, out streamID))
            {
                string cmd = string.Empty;
                if (attibuteName == null || attibuteName == "id2" || attibuteName == "id")
                    switch (m_streamControls[streamID].Set(iDynControl))
                    {
                        case ProfileControls.StreamControl.Defaults:
                            iDynControl.valueChanged -= DefaultClicked;
                            iDynControl.valueChanged += DefaultClicked;
                            break;
                        case ProfileControls.StreamControl.MaxBitrate:
                        case ProfileControls.StreamControl.TargetBitrate:
                            iDynControl.valueChanged -= BitRateChanged;
                            iDynControl.valueChanged += BitRateChanged;
                            break;
                        case ProfileControls.StreamControl.AveragingPeriod:
                            iDynControl.valueChanged -= SetTargetBitreteEnabled;
                            iDynControl.valueChanged += SetTargetBitreteEnabled;
                            break;
                        case ProfileControls.StreamControl.GopStructure:
                            iDynControl.valueChanged -= SetFramerateEnabled;
                            iDynControl.valueChanged += SetFramerateEnabled;
                            break;
                        case ProfileControls.StreamControl.FrameRate:
                            iDynControl.valueChanged -= OnFpsChanges;
                            iDynControl.valueChanged += OnFpsChanges;
                            break;
                    }

            }
            // The ProfilesVM index control becomes IndexTab, replacing any earlier one.
            if (key == ProfilesVM && iDynControl is IDynIndexControl)
            {
                IndexTab = iDynControl as IDynIndexControl;
                IndexTab.indexValueChanged -= EncoderProfile_indexValueChanged;
                IndexTab.indexValueChanged += EncoderProfile_indexValueChanged;
            }
            base.RegisterControl(iDynControl, attibuteName, key);

            // An EncoderProfile registered under Master becomes a slave of this instance and is
            // added to Slaves only once.
            if (key == "Master" && iDynControl is EncoderProfile)
            {
                var ep = iDynControl as EncoderProfile;
                ep.m_master = this;
                if (!Slaves.Contains(ep))
                    Slaves.Add(ep);
            }
        }

        /// <summary>
        /// Reverses RegisterControl. The slot is cleared only while it still holds this control,
        /// and the matching handler is unsubscribed.
        /// </summary>
        public override void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.DeregisterControl(iDynControl, attibuteName, key);
            if (String.IsNullOrEmpty(key))
                key = GetKey(iDynControl);
            int streamID;
            if (TryGetStreamID(iDynControl, out streamID))
            {
                string cmd = string.Empty;
                if (attibuteName == null || attibuteName == "ref" || attibuteName == "id")
                    switch (m_streamControls[streamID].Remove(iDynControl, key))
                    {
                        case ProfileControls.StreamControl.Defaults:
                            iDynControl.valueChanged -= DefaultClicked;
                            break;
                        case ProfileControls.StreamControl.MaxBitrate:
                        case ProfileControls.StreamControl.TargetBitrate:
                            iDynControl.valueChanged -= BitRateChanged;
                            break;
                        case ProfileControls.StreamControl.AveragingPeriod:
                            iDynControl.valueChanged -= SetTargetBitreteEnabled;
                            break;
                        case ProfileControls.StreamControl.GopStructure:
                            iDynControl.valueChanged -= SetFramerateEnabled;
                            break;
                        case ProfileControls.StreamControl.FrameRate:
                            iDynControl.valueChanged -= OnFpsChanges;
                            break;

                    }

            }
            if (key == ProfilesVM && iDynControl == IndexTab)
            {
                IndexTab.indexValueChanged -= EncoderProfile_indexValueChanged;
                IndexTab = null;
            }
        }

        /// <summary>
        /// Rebuilds the I-frame distance value map of the same stream, because the I-frames per
        /// second shown there depend on the frame rate.
        /// </summary>
        private void OnFpsChanges(IDynControl iDynControl)
        {
            if (iDynControl == null)
                return;
            int streamID;
            if (TryGetStreamID(iDynControl, out streamID) && streamID >= 0 && streamID < m_streamControls.Count &&
                m_streamControls[streamID] != null)
            {
                //need to update I-frame distance
                StringBuilder sb = new StringBuilder();
                GetIFramedistValueMap(sb, (ushort)streamID);
                m_streamControls[streamID].IFrameDistance.SetAttribute("valuemap", sb.ToString());
            }
        }

        /// <summary>
        /// Multiple-value states are ignored. Only resolution and bitrate optimization changes mark
        /// this manager changed, matching what SaveValues writes; every change still reaches the
        /// base and raises the change event.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            if (iDynControl.MultipleValue)
                return;
            if (m_streamControls.Values.Any(x => x.Resolution == iDynControl))
                IsValueChanged = true;
            if (m_streamControls.Values.Any(x => x.BitrateOptimization == iDynControl))
                IsValueChanged = true;
            base.OnValueChanged(iDynControl);
            SendEventValueChanged();
        }

        /// <summary>
        /// Holds the registered controls of one stream, one slot per StreamControl. Slots not
        /// filled stay null and are left out of All.
        /// </summary>
        private sealed class ProfileControls
        {
            public enum StreamControl
            {
                Name,
                BitRateOptimization,
                MaxBitrate,
                TargetBitrate,
                FrameRate,
                Resolution,
                Info,
                GopStructure,
                AveragingPeriod,
                MaxGopLen,
                IFrameDistance,
                EnhancedPrediction,
                MinPFrameQP,
                IPFrameDeltaQP,
                BackgroundDeltaQP,
                ObjectDeltaQP,
                Defaults,
                Unknown
            }
            public IDynControl ProfileName { get { return m_controls[StreamControl.Name]; } }
            public IDynControl MaxBitrate { get { return m_controls[StreamControl.MaxBitrate]; } }
            public IDynControl BitrateOptimization { get { return m_controls[StreamControl.BitRateOptimization]; } }
            public IDynControl TargetBitrate { get { return m_controls[StreamControl.TargetBitrate]; } }
            public IDynControl FrameRate { get { return m_controls[StreamControl.FrameRate]; } }
            public IDynControl Resolution { get { return m_controls[StreamControl.Resolution]; } }
            public IDynControl Info { get { return m_controls[StreamControl.Info]; } }
            public IDynControl GopStructure { get { return m_controls[StreamControl.GopStructure]; } }
            public IDynControl AveragingPeriod { get { return m_controls[StreamControl.AveragingPeriod]; } }
            public IDynControl IFrameDistance { get { return m_controls[StreamControl.IFrameDistance]; } }
            public IDynControl EnhancedPrediction { get { return m_controls[StreamControl.EnhancedPrediction]; } }

            /// <summary>
            /// Every slot except Unknown starts as null, so the getters above can index without
            /// checking.
            /// </summary>
            private Dictionary<StreamControl, IDynControl> m_controls = new Dictionary<StreamControl, IDynControl>() {
                { StreamControl.Name, null},
                { StreamControl.BitRateOptimization, null},
                { StreamControl.MaxBitrate, null},
                { StreamControl.TargetBitrate, null},
                { StreamControl.FrameRate, null},
                { StreamControl.Resolution, null},
                { StreamControl.Info, null},
                { StreamControl.GopStructure, null},
                { StreamControl.AveragingPeriod, null},
                { StreamControl.MaxGopLen, null},
                { StreamControl.IFrameDistance, null},
                { StreamControl.EnhancedPrediction, null},
                { StreamControl.MinPFrameQP, null},
                { StreamControl.IPFrameDeltaQP, null},
                { StreamControl.BackgroundDeltaQP, null},
                { StreamControl.ObjectDeltaQP, null},
                { StreamControl.Defaults, null}, };

            public IEnumerable<IDynControl> All
            {
                get
                {
                    return m_controls.Values.Where((value) => value != null);
                }
            }

            /// <summary>
            /// Clears a slot only if it holds this control. The slot name is the part after the
            /// slash in the ControlID.
            /// </summary>
            public StreamControl Remove(IDynControl control, string key, AttributeInfo ai = null)
            {
                if (key == null || control == null || control.Info == null)
                    return StreamControl.Unknown;
                var split = control.Info.ControlID.Split("/".ToCharArray());

                if (split.Length != 2)
                    return StreamControl.Unknown;

                StreamControl id;
                if (Enum.TryParse(split[1], out id) && m_controls[id] == control)
                {
                    m_controls[id] = null;
                    return id;
                }

                return StreamControl.Unknown;
            }
            /// <summary>
            /// Parameter IDs assigned to controls by slot name in Set. Slots without an entry keep
            /// the ID they were created with.
            /// </summary>
            static Dictionary<string, string> Commands = new Dictionary<string, string> // control name - command value
                {
                    {"FrameRate",             "rcpp:06060830n1" },
                    {"TargetBitrate",         "rcpp:06070830n1" },
                    {"AveragingPeriod",       "rcpp:06220830n1" },
                    {"MaxBitrate",            "rcpp:06120830n1" },
                    {"Name",                  "rcpp:06021030n1" },
                    {"GopStructure",          "rcpp:0A940130n1" },
                    {"IFrameDistance",        "rcpp:06040830n1" },
                    {"EnhancedPrediction" ,   "rcpp:06270130n1" },
                    {"MinPFrameQP",           "rcpp:06200830n1" },
                    {"IPFrameDeltaQP",        "rcpp:06210430n1" },
                    {"BackgroundDeltaQP",     "rcpp:06240430n1" },
                    {"ObjectDeltaQP",         "rcpp:06250430n1" },
                };
            /// <summary>
            /// Fills the slot named after the slash and replaces any earlier control there. For
            /// example, "1/TargetBitrate" fills TargetBitrate and takes its ID from Commands.
            /// </summary>
            public StreamControl Set(IDynControl control)
            {
                if (control == null || control.Info == null || String.IsNullOrEmpty(control.Info.ControlID))
                    return StreamControl.Unknown;
                var split = control.Info.ControlID.Split("/".ToCharArray());
                if (split.Length != 2)
                    return StreamControl.Unknown;
                StreamControl id;
                if (Enum.TryParse(split[1], out id))
                {
                    string cmd;
                    if (Commands.TryGetValue(split[1], out cmd))
                        control.Info.ID = cmd;
                    m_controls[id] = control;
                    return id;
                }

                return StreamControl.Unknown;
            }
        }

        /// <summary>
        /// After confirmation, resets the selected profile to defaults on every target device, then
        /// reloads the parent once all writes have answered. It needs a profile index on this
        /// manager and a control that belongs to a stream.
        /// </summary>
        protected void DefaultClicked(IDynControl iDynControl)
        {
            if (IndexCtrl == null || IndexCtrl.IdIndex == -1)
                return;

            ushort stream = 0;
            if (!TryGetStream(iDynControl, out stream))
                return;
            var result = TopMostMessageBox.Show(tr("Reset settings for selected profile?"),
                                    tr("Warning"),
                                    MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Warning);
            if (result != DialogResult.Yes)
                return;
            bool sendDone = false;
            int toBeSaved = 0;
            // Each answer with an ID lowers toBeSaved. The reload runs only once all writes have
            // been sent and none remain. It therefore runs on the last answer, or on the final
            // manual call when every answer came back during the loop or nothing was sent.
            var causeNextlLoad = new Device.ValueResponseEvent((id, val, vo) =>
            {
                if (id != null) { --toBeSaved; }
                if (sendDone && toBeSaved == 0)
                {
                    var config = ConfigXmlCollections.ConfigXmlCollectionFactory.ConfigXmlCollection;
                    if (config != null && config.ConfigXmlLib != null)
                    {
                        config.ConfigXmlLib.ExecuteMethod(Info.IDynParentControl, "ReassignProfiles",
                                                                        null, new ExecParams(this));
                    }
                    Info.IDynParentControl.LoadValues();
                }
            });
            foreach (var device in Target.Devices)
            {
                bool perCoder;
                if (ProfilePerCoder.TryGetValue(device, out perCoder) && perCoder)
                {
                    foreach (var cam in Target.Cameras.Where((c) => c.Device == device))
                    {
                        // A per-coder device gets one write per target camera of that device, with
                        // this stream's coder ID in the high byte. Other devices get one write
                        // with the plain profile number.
                        ushort tempValue = (ushort)IndexCtrl.IdIndex;
                        tempValue |= (ushort)(cam.Device.GetVideoCoderId((ushort)cam.ID, stream) << 8);
                        ++toBeSaved;
                        device.WriteDeviceValue(Mpeg4Defaults, tempValue, 0, new ValueOptions(iDynControl, causeNextlLoad));
                    }
                }
                else
                {
                    ++toBeSaved;
                    device.WriteDeviceValue(Mpeg4Defaults, (ushort)IndexCtrl.IdIndex, 0, new ValueOptions(iDynControl, causeNextlLoad));
                }
            }
            sendDone = true;
            causeNextlLoad(null, null, null);

        }

        /// <summary>
        /// True when every target device runs individual coder mode, and also when there are no
        /// devices.
        /// </summary>
        protected bool IndividualCoderMode
        {
            get
            {
                return Target.Devices.All(d => EncoderStreamsControlManager.GetIndividualCoderMode(d));
            }
        }

        /// <summary>
        /// True when some but not all target devices run individual coder mode.
        /// </summary>
        protected bool MixedCoderMode
        {
            get
            {
                if (Target.Devices.Any(d => EncoderStreamsControlManager.GetIndividualCoderMode(d)))
                    return !Target.Devices.All((d) => EncoderStreamsControlManager.GetIndividualCoderMode(d));
                return false;
            }
        }
        /// <summary>
        /// Decides whether a stream copies another from each camera's base operation mode; a mode
        /// of 0, or one whose description has Copy set, counts as copy. The result is undecided
        /// when coder modes are mixed, when not every camera has a mode array, when bomo has no
        /// offset for the stream, when an array is too short, or when cameras disagree.
        /// </summary>
        private bool IsCopyStream(ushort stream, out bool multiple)
        {
            multiple = false;
            if (MixedCoderMode || BaseOperationModeValues.Count != Target.Cameras.Count())
            {
                multiple = true;
                return false;
            }
            ValueContainer.BoolValueContainer bvc = new ValueContainer.BoolValueContainer();
            int offset;
            if (!EncoderStreamsControlManager.bomo.TryGetValue((int)stream, out offset))
            {
                multiple = true;
                return false;
            }
            bool error = false;
            foreach (var item in BaseOperationModeValues)
            {
                // The 4-byte mode must fit, so offset 8 needs at least 12 bytes.
                if (offset + 4 > item.Value.Length)
                    error = true;
                else
                {
                    var mode = Utils.ToUInt32(item.Value, offset);
                    EncModeDesc desc;
                    // A mode ID without a cached description is not a copy.
                    bvc.Value = ((mode == 0) || (EncModeDescValues.TryGetValue(mode, out desc) && desc.Copy));
                }
            }
            if (bvc.MultipleValue || error)
                multiple = true;
            return bvc.Value;
        }

        /// <summary>
        /// A stream is JPEG when its coder operation mode is 0. Outside individual coder mode the
        /// answer is false and decided. Mixed modes, cameras missing from the cache, a missing
        /// coder entry or disagreeing cameras make it undecided.
        /// </summary>
        private bool IsJpegStream(ushort stream, out bool multiple)
        {
            multiple = false;
            bool error = false;
            ValueContainer.UInt32ValueContainer uvc = new ValueContainer.UInt32ValueContainer();
            if (!IndividualCoderMode)
                return false;
            if (MixedCoderMode || CoderOperationMode.Count != Target.Cameras.Count())
            {
                multiple = true;
                error = true;
                return false;
            }
            foreach (var opMode in CoderOperationMode)
            {
                // The camera's coder ID for this stream is the key under which LoadValues filed
                // the mode.
                ushort coderId = opMode.Key.Device.GetVideoCoderId((ushort)opMode.Key.ID, stream);
                uint value;
                if (opMode.Value.TryGetValue(coderId, out value))
                    uvc.Value = value;
                else
                {
                    error = true;
                    break;
                }
            }
            if (uvc.MultipleValue || error)
                multiple = true;
            return uvc.Value == 0;
        }


        /// <summary>
        /// For non-JPEG streams, once both bitrate controls are loaded and the target parses, the
        /// maximum's minval becomes the target. A target of 4000 makes 4000 the lowest allowed
        /// maximum. Nothing happens when the maximum has no parseable maxval.
        /// </summary>
        private void BitRateChanged(IDynControl idc)
        {
            ushort stream;
            if (TryGetStream(idc, out stream))
            {
                bool isMultiple; // may remain unused
                if (!IsJpegStream(stream, out isMultiple))
                {
                    IDynControl maxBitrate = m_streamControls[stream].MaxBitrate;
                    IDynControl targetBitrate = m_streamControls[stream].TargetBitrate;

                    if (maxBitrate == null || maxBitrate.State < ControlState.Loaded)
                        return;

                    if (targetBitrate == null || targetBitrate.State < ControlState.Loaded)
                        return;

                    int targetBitrateValue = 0;
                    if (!int.TryParse(targetBitrate.ValueString, out targetBitrateValue))
                        return;
                    int maxBitrateValue;
                    if (int.TryParse(maxBitrate.Get("maxval").ToString(), out maxBitrateValue))
                    {
                        maxBitrate.SetAttribute("minval", targetBitrateValue.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// An averaging period of "0" disables the target bitrate and shows the reason as its
        /// status text.
        /// </summary>
        private void SetTargetBitreteEnabled(IDynControl idc)
        {
            ushort stream;
            ProfileControls controls;
            if (TryGetStream(idc, out stream) &&
                m_streamControls.TryGetValue(stream, out controls) &&
                controls.AveragingPeriod != null &&
                controls.TargetBitrate != null)
            {
                bool isEnabled = controls.AveragingPeriod.ValueString != "0";
                controls.TargetBitrate.AlwaysDisabled = !isEnabled;

                var t = isEnabled ? "" : tr("Averaging period not set");
                controls.TargetBitrate.SetStatus(ControlStatus.Default, t, t);
            }
        }
        private void SetFramerateEnabled(IDynControl idc)
        {
            ushort stream;
            ProfileControls controls;
            if (TryGetStream(idc, out stream) &&
                 m_streamControls.TryGetValue(stream, out controls))
            {
                if (controls.FrameRate == null)
                    return;
                bool isEnabled = true;
                bool isJPEG;
                if (!IsJpegStream(stream, out isJPEG) && !isJPEG)
                {
                    if (!isEnabled)
                    {
                        isEnabled =
                            VersionTools.GetFirmwareType(global::IEnumerableExtensions.ToArrayList(Target.Devices)) ==
                            DTPlatform.CPP6;
                    }
                    if (!isEnabled)
                    {
                        if (controls.GopStructure == null)
                            isEnabled = true;
                        else
                        {
                            int value;
                            isEnabled = TryGetInt(controls.GopStructure, out value) && value == 0;
                        }
                    }
                }
                // The frame rate is disabled and shown as multiple when cameras report different
                // base frame rates or none at all.
                var distinctBase = BaseFrameRateVal.Values.Distinct();
                if (distinctBase.Count() != 1)
                {
                    isEnabled = false;
                    controls.FrameRate.MultipleValue = true;
                }
                controls.FrameRate.AlwaysDisabled = !isEnabled;
            }
        }

        /// <summary>
        /// Finds the stream whose group holds the control; returns false with stream 0 when no
        /// group holds it.
        /// </summary>
        private bool TryGetStream(IDynControl iDynControl, out ushort stream)
        {
            stream = 0;
            foreach (var item in m_streamControls)
            {
                if (item.Value.All.Any((x) => x == iDynControl))
                {
                    stream = ((ushort)item.Key);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A user profile selection makes each slave reapply values. Changes during OnValuesLoaded
        /// are skipped because the slaves are filled there anyway.
        /// </summary>
        private void EncoderProfile_indexValueChanged(IDynControl idc, ValueChangedAction action, CancelEventArgs cancelEventArgs)
        {
            if (!m_settingValues)
            {
                foreach (var s in Slaves)
                    s.OnIndexChanged();
            }
        }

        /// <summary>
        /// Clears the maximum bitrate lower bound before SetValues, which recomputes it through
        /// BitRateChanged for the newly selected profile.
        /// </summary>
        private void OnIndexChanged()
        {
            foreach (var item in m_streamControls)
            {
                if (item.Value.MaxBitrate != null)
                    item.Value.MaxBitrate.SetAttribute("minval", "0");
            }
            SetValues();
        }

        /// <summary>
        /// Returns the base value for the key as text, or an empty string when there is none.
        /// </summary>
        public string Get(string key, ushort stream)
        {
            object val = Get(key);
            if (val == null)
                return string.Empty;
            return val.ToString();
        }

        /// <summary>
        /// Builds the I-frame distance map "0=Auto|3=3 (x I-frames/s)|..." up to the smallest
        /// maximum GOP length of all devices. The upper end is 60 when not every device answered.
        /// </summary>
        private void GetIFramedistValueMap(StringBuilder sb, ushort stream)
        {
            const float KFramesMin = 3f;
            const float KFramesMax = 60;

            int baseRate = 0;
            // The base rate is passed on only when every camera answered with the same value;
            // otherwise GetBaseRate gets 0.
            if (BaseFrameRateVal.Count == Target.Cameras.Count())
            {
                var distinct = BaseFrameRateVal.Values.Distinct();
                if (distinct.Count() == 1)
                {
                    baseRate = ((int)distinct.First());
                }
            }
            float baseFrameRateValue = DynLayoutTools.GetBaseRate(Target.Devices,baseRate);
            ValueContainer.FloatValueContainer fvc = new ValueContainer.FloatValueContainer();

            // The frame skip ratio comes from the stream's frame rate control when it is loaded or
            // changed. Otherwise it comes from each camera's cached FrameSkipRatio for the
            // selected profile descriptor.
            bool fpsFromControl = false;
            if (m_streamControls[stream] != null && m_streamControls[stream].FrameRate != null)
            {
                if (m_streamControls[stream].FrameRate.State == ControlState.Loaded ||
                    m_streamControls[stream].FrameRate.State == ControlState.Changed)
                {
                    fpsFromControl = true;
                    float val = 0;
                    if (float.TryParse(m_streamControls[stream].FrameRate.ValueString, out val))
                        fvc.Value = val;
                }
            }
            if (!fpsFromControl)
            {
                foreach (var cam in Target.Cameras)
                {
                    if (IndexCtrl != null && IndexCtrl.IdIndex != -1)
                    {
                        ushort tempValue = (ushort)IndexCtrl.IdIndex;
                        bool perCoder;
                        if (ProfilePerCoder.TryGetValue(cam.Device, out perCoder) && perCoder)
                            tempValue |= (ushort)(cam.Device.GetVideoCoderId((ushort)cam.ID, stream) << 8);
                        Dictionary<ushort, uint> current;
                        uint value;
                        if (FrameSkipRatioValues.TryGetValue(cam as Camera, out current) && current.TryGetValue(tempValue, out value))
                        {
                            fvc.Value = (float)value;
                        }
                    }
                }
            }
            // A single non-zero ratio divides the base rate. For example, 30 with ratio 2 gives
            // 15, and entry 5 then reads 5=5 (3.00 I-frames/s).
            if (!fvc.MultipleValue && fvc.Value != 0)
                baseFrameRateValue /= (float)fvc.Value;

            float gopMaxLen = KFramesMax;
            if (GopMaxLen.Count == Target.Devices.Count())
                gopMaxLen = (float)GopMaxLen.Values.Min();
            sb.Append("0=Auto");
            // Entries start at 3, so a maximum below 3 leaves only 0=Auto. The rate note is left
            // out when the rate is 0 or the ratio is undecided.
            for (float i = KFramesMin; i <= gopMaxLen; ++i)
            {
                sb.AppendFormat("|{0:0}={0:0}", i);
                if (baseFrameRateValue != 0 && i != 0 && !fvc.MultipleValue)
                    sb.AppendFormat(" ({0:0.00} I-frames/s)", (baseFrameRateValue / i));
            }
        }

        /// <summary>
        /// Passes the common base frame rate, or 0 when cameras disagree or not all answered. The
        /// default is the largest base rate divided by 1000, so 30000 gives 30; it stays 60 when
        /// not all cameras answered.
        /// </summary>
        private void GetFrameRateValueMap(StringBuilder sb, int stream)
        {
            uint val = 0;
            int maxFrameRate = 60;
            ValueContainer.StringValueContainer svc = new ValueContainer.StringValueContainer();
            if (BaseFrameRateVal.Count == Target.Cameras.Count())
            {
                var distinct = BaseFrameRateVal.Values.Distinct();
                if (distinct.Count() == 1)
                {
                    val = distinct.First();
                }
                if (distinct.Count() > 0)
                {
                    maxFrameRate = ((int)distinct.Max()) / 1000;
                }
            }
            // A base rate above int.MaxValue makes Convert.ToInt32 throw; the exception is
            // swallowed and nothing is appended.
            try
            {
                int intVal = Convert.ToInt32(val);
                sb.Append(DynLayoutTools.GetFpsMap(Target.Devices,intVal, defaultRate: maxFrameRate));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Lists the GOP structures every device supports as entries such as 0=IP|1=IBP, and
        /// returns how many there are.
        /// </summary>
        private int GetGopValueMap(StringBuilder sb, out bool multiple, out bool error)
        {
            multiple = false;
            error = false;
            // Not all devices answered, so the result is undecided; returning 1 makes the caller
            // set the control read-only.
            if (GopStructOptVal.Count != Target.Devices.Count())
            {
                multiple = true;
                return 1;
            }
            Byte[] gopVal = GopNames.Keys.Select((x) => x).ToArray();

            foreach (var options in GopStructOptVal.Values)
            {
                // A valid list starts with its entry count. [2, 0, 1] passes, while [3, 0, 1] or
                // null is an error and that device is left out of the intersection.
                if (options == null || options.Length == 0 || options[0] != (options.Length - 1))
                {
                    error = true;
                    continue;
                }
                // Intersection: the device lists [2, 0, 1] and [3, 0, 1, 2] leave 0 and 1.
                gopVal = (gopVal.Where((x) => options.Skip(1).Contains(x))).ToArray();
            }
            foreach (var v in gopVal)
            {
                string name;
                if (GopNames.TryGetValue(v, out name))
                {
                    if (sb.Length > 0)
                        sb.Append("|");
                    sb.AppendFormat("{0}={1}", v, name);
                }
            }
            return gopVal.Length;
        }
        /// <summary>
        /// Display names of the GOP structure codes offered by GetGopValueMap; codes missing here
        /// are dropped from the map.
        /// </summary>
        Dictionary<byte, string> GopNames = new Dictionary<byte, string>() {
            {(byte)0, tr("IP")},
            {(byte)1, tr("IBP")},
            {(byte)2, tr("IBBP")},
            {(byte)3, tr("")},
        };

        /// <summary>
        /// For each profile 1 to 8, collects the name from every target camera and every stream
        /// group that has controls, then appends number=name. Disagreeing names show
        /// Translations.Multiple, and a missing or empty name falls back to the numbered profile
        /// text.
        /// </summary>
        protected void GetProfiles(StringBuilder sb)
        {

            foreach (var prof in defaultProfiles)
            {
                ValueContainer.StringValueContainer svc = new ValueContainer.StringValueContainer();
                foreach (var streamCtrl in m_streamControls)
                {
                    // All already excludes nulls, so this skips groups with no registered
                    // controls.
                    if (streamCtrl.Value.All.All((x) => x == null))
                        continue;
                    int stream = streamCtrl.Key;
                    foreach (var cam in Target.Cameras)
                    {
                        ushort tempValue = prof;
                        bool perCoder;
                        if (ProfilePerCoder.TryGetValue(cam.Device, out perCoder) && perCoder)
                            tempValue |= (ushort)(cam.Device.GetVideoCoderId((ushort)cam.ID, stream) << 8);
                        Dictionary<ushort, string> current;
                        string value;
                        // Names have no forwarding property, so the master's field is read
                        // directly.
                        if ((m_master ?? this).m_mpeg4Names.TryGetValue(cam as Camera, out current) && current.TryGetValue(tempValue, out value))
                            svc.Value = value;
                    }
                }
                if (sb.Length > 0)
                    sb.Append("|");
                string s = svc.Value;
                if (svc.MultipleValue)
                    s = Translations.Multiple;
                else if (string.IsNullOrEmpty(svc.Value))
                    s = string.Format(EncoderStreamsControlManager.profileN, prof);
                sb.Append(string.Format("{0}={1}", prof, s));
            }
        }
    }
}
