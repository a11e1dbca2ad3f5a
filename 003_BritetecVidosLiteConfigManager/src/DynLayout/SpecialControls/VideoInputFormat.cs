/*
 * Reads the video input format, image rotation and mirroring, image stabilisation and video output
 * settings from one or more selected devices, fills the child controls of a dynamic layout with
 * choices, and writes the user's edits back. LoadValues requests values from each device;
 * ValueForwarderDoneRead counts the replies, and OnValuesLoaded decodes the raw bytes into
 * per-device caches, a resolution-to-format map and value maps for the children. OnValueChanged
 * asks for confirmation when a change needs a reboot and then calls SaveValues, which turns the
 * child values into write commands for every device and selected line. OnValuesSaved either resets
 * the devices or starts a reload timer; that timer starts a ping round, and once every device
 * answers, all devices are reloaded. The caches, the device list and the platform counters filled
 * during loading are shared by saving and by the Get queries, so LoadValues must run before any of
 * them.
 */
using DevComponents.DotNetBar;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows.Forms;
using Britetec;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Manages a group of child controls, each found by one of the CID_ keys below, and keeps
    /// per-device state between a load and the following save. Several children are fetched with
    /// GetSlave without an existence check, so the layout must register RotateImage, MirrorImage,
    /// AnalogOutput, OutputLineCrop, RotationInfo and RotationButton whenever the code paths that
    /// use them run.
    /// </summary>
    public class VideoInputFormat : DynControlManager<object>
    {
        #region Properties

        /// <summary>
        /// Keys under which the child controls are registered; GetKey and ControlID values are
        /// compared against these strings, so a changed key silently disables the matching logic.
        /// </summary>
        private const string CID_BaseFramerate = "BaseFramerate";
        private const string CID_RotateImage = "RotateImage";
        private const string CID_RotationInfo = "RotationInfo";
        private const string CID_RotationButton = "RotationButton";
        private const string CID_MirrorImage = "MirrorImage";
        private const string CID_MaxFramerate = "MaxFramerate";
        private const string CID_EIS = "EIS";
        private const string CID_AnalogOutput = "AnalogOutput";
        private const string CID_OutputLineCrop = "OutputLineCrop";

        /// <summary>
        /// FwVersionCpp14Release is compared with the lowest and highest firmware version across
        /// the selection in LoadValues; FwVersionExtendedFormatLabels is compared with each
        /// device's own SWVersionInt to pick the label builder and to enable AISP labels.
        /// </summary>
        private const uint FwVersionCpp14Release = 1584;
        private const uint FwVersionExtendedFormatLabels = 4096;

        /// <summary>
        /// Read codes are requested in CreateForwarderValues and later read back with
        /// GetDeviceValue; the codes ending in Set are used only for the writes in SaveValues.
        /// </summary>
        private const OpCode OpVideoInputFormatEx = (OpCode)185601072u;
        private const OpCode OpVideoInputFormatExSet = (OpCode)185601073u;
        private const OpCode OpVideoInputFormatExVerbose = (OpCode)201002032u;
        private const OpCode OpImuSensorOrientation = (OpCode)205065264u;
        private const OpCode OpVideoInputFormatCur = (OpCode)194710576u;
        private const OpCode OpVideoOutputLineMode = (OpCode)117440816u;
        private const OpCode OpVideoOutputLineModeSet = (OpCode)117440817u;
        private const OpCode OpVideoOutStandardOptions = (OpCode)219024432u;
        private const OpCode OpOutputLineCrop = (OpCode)118227248u;
        private const OpCode OpOutputLineCropSet = (OpCode)118227249u;
        private const OpCode OpVideoOutputFormatCur = (OpCode)118096432u;
        private const OpCode OpVideoOutputFormatCurSet = (OpCode)118096433u;

        /// <summary>
        /// Bit masks tested against ConfVideoOutStandardOptionsItem.Flags: Off and CustomFormat in
        /// GetValueMap_VideoOutputFormat, Analog and OutputLineCrop in OnValuesLoaded.
        /// </summary>
        private const int OutStandardFlagOff = 1;
        private const int OutStandardFlagCustomFormat = 2;
        private const int OutStandardFlagAnalog = 4;
        private const int OutStandardFlagOutputLineCrop = 8;

        /// <summary>
        /// Groups format IDs by resolution; rebuilt in OnValuesLoaded and used by SaveValues to
        /// turn a resolution chosen in MaxFramerate back into the list of format IDs to try.
        /// </summary>
        private Dictionary<Resolution, List<FPSInfo>> m_frameRatesForResolution = new Dictionary<Resolution, List<FPSInfo>>();
        /// <summary>
        /// Per-device parsed data (verbose format list, current rotation, sensor roll) filled
        /// during loading and read by SaveValues, Get and the rotation helpers.
        /// </summary>
        private DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();
        /// <summary>
        /// Snapshot of the target devices taken in LoadValues; almost every other method iterates
        /// it, so none of them may run before the first load.
        /// </summary>
        private List<IDevice> m_devices;
        /// <summary>
        /// True when the highest firmware in the selection reaches FwVersionCpp14Release; since a
        /// mixed selection is locked out in LoadValues, a load that proceeds with this flag set has
        /// every device at or above that version.
        /// </summary>
        private bool m_fwVersionBe630;
        /// <summary>
        /// Fires once after a save; its interval is m_reloadTimerInterval, which OnValueChanged may
        /// raise to 17000 ms and Reset returns to the 2000 ms default.
        /// </summary>
        private Timer m_reloadTimer;
        private int m_reloadTimerInterval = DefaultReloadTimerInterval;
        private const int DefaultReloadTimerInterval = 2000;
        /// <summary>
        /// Mirrors the last Freeze call; the reload tick checks it so a frozen control does not
        /// start a ping round.
        /// </summary>
        private bool m_freeze;
        /// <summary>
        /// Set when the rotation button is used; SaveValues then takes each line's rounded sensor
        /// roll as the rotation instead of the RotateImage value.
        /// </summary>
        private bool m_rotationButtonActive;
        /// <summary>
        /// Counts of devices in each output platform group, incremented by CreateForwarderValues
        /// and zeroed at the start of LoadValues; GetOutputFormat compares them with the device
        /// count.
        /// </summary>
        private int m_cpp14DevicesCount;
        private int m_rtosDevicesCount;
        /// <summary>
        /// Set when the OutputLineCrop child changes; only then does SaveValues send a crop write.
        /// </summary>
        private bool m_cropChanged;
        /// <summary>
        /// Latched true by any receive error in a load reply and cleared only at the start of
        /// LoadValues.
        /// </summary>
        private bool m_readError;
        /// <summary>
        /// Value map of the BaseFramerate child, rebuilt on every OnValuesLoaded and searched by
        /// Get("fps").
        /// </summary>
        private ValueMapCreator m_vmcBaseFramerate;
        /// <summary>
        /// Get keys of the form rotationsForId_ followed by a format number, for example
        /// rotationsForId_5, return the rotations that format allows on all selected lines.
        /// </summary>
        private const string rotationByID = "rotationsForId_";
        private const string fps = "fps";
        /// <summary>
        /// Order matters: the rotation byte of the device encodes index times two plus the mirror
        /// bit, so index 2 means 180 degrees.
        /// </summary>
        private uint[] possibleRotations = new uint[] { 0, 90, 180, 270 };
        /// <summary>
        /// Maps an angle to the bit tested against a format's RotationOptions when the image is not
        /// mirrored; GetRotations and OnValuesLoaded look these up by angle.
        /// </summary>
        private static Dictionary<uint, byte> rotateFilterNoMirror = new Dictionary<uint, byte>()
        {
            { 0, 1},
            { 90, 4}, 
            { 180, 16}, 
            { 270, 64}, 
        };

        /// <summary>
        /// Same lookup for mirrored images; the four values OR together to 0xAA, the mask
        /// OnValuesLoaded uses to decide whether any mirrored variant exists.
        /// </summary>
        private static Dictionary<uint, byte> rotateFilterMirror = new Dictionary<uint, byte>()
        {
            { 0, 2},
            { 90, 8}, 
            { 180, 32}, 
            { 270, 128}, 
        };

        /// <summary>
        /// Width and height pair with value equality and a matching hash, so two instances with
        /// equal sizes share one dictionary key in m_frameRatesForResolution.
        /// </summary>
        private class Resolution
        {
            public uint W;
            public uint H;

            /// <summary>
            /// Produces text such as 1920x1080; this string is also the value stored in the
            /// MaxFramerate child and matched again in SaveValues, so both sides depend on this
            /// exact format.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0}x{1}", W, H);
            }

            public override bool Equals(object obj)
            {
                Resolution r = obj as Resolution;
                if (r == null) return false;
                return r.W == W && r.H == H;
            }

            public override int GetHashCode()
            {
                // For 1920x1080 this gives 19201080; the hash only has to agree for equal
                // resolutions, which it always does because it is computed from W and H alone.
                return ((int)W) * 10000 + (int)H;
            }

            public Resolution(uint w, uint h)
            {
                W = w;
                H = h;
            }
        }

        /// <summary>
        /// Result of GetOutputFormat: Rtos or CPP14 when every device falls into that group,
        /// Multiple for mixed selections or devices counted in neither group.
        /// </summary>
        public enum OutputFormatCommandSetEn
        {
            Rtos = 0,
            CPP14 = 1,
            Multiple = 2,
        }

        /// <summary>
        /// One selectable format: Format is the device's format ID and FPS the rate in thousandths
        /// of a frame per second, so 25000 is displayed as 25 fps.
        /// </summary>
        private class FPSInfo
        {
            public ushort Format;
            public uint FPS;

            public FPSInfo(ushort format, uint fps)
            {
                Format = format;
                FPS = fps;
            }

            /// <summary>
            /// Gives text such as 25000@11 (rate first, then format ID).
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0}@{1}", FPS, Format);
            }

            public override bool Equals(object obj)
            {
                FPSInfo r = obj as FPSInfo;
                if (r == null) return false;
                return r.Format == Format && r.FPS == FPS;
            }

            public override int GetHashCode()
            {
                // Equal FPSInfo values always hash equally; different pairs may collide, which
                // only costs lookup speed.
                return (int)FPS + Format;
            }
        }

        /// <summary>
        /// Holds one ValueCollection per device so data parsed during loading is still available
        /// when saving.
        /// </summary>
        public class DeviceValueCollection
        {
            private Dictionary<IDevice, ValueCollection> m_valueCollection = new Dictionary<IDevice, ValueCollection>();
            /// <summary>
            /// Returns false for a device that never had an entry created; SaveValues and
            /// GetRotations use this to skip such devices.
            /// </summary>
            public bool GetValueCollection(IDevice device, out ValueCollection valueCollection)
            {
                return m_valueCollection.TryGetValue(device, out valueCollection);
            }

            /// <summary>
            /// Creates and stores an empty collection on first use, so callers always receive a
            /// non-null collection.
            /// </summary>
            public void GetAddValueCollection(IDevice device, out ValueCollection valueCollection)
            {
                if (m_valueCollection.TryGetValue(device, out valueCollection))
                    return;
                valueCollection = new ValueCollection();
                m_valueCollection.Add(device, valueCollection);
            }

            public void Clear()
            {
                m_valueCollection.Clear();
            }
        }

        /// <summary>
        /// Parsed per-device data; the two dictionaries are keyed by video input line number.
        /// </summary>
        public class ValueCollection
        {
            /// <summary>
            /// Parsed verbose format list; stays null on firmware below FwVersionCpp14Release,
            /// which disables the rotation and reboot checks that read it.
            /// </summary>
            public ConfVideoInputFormatExVerbose VideoInputFormatExVerbose;
            //  VideoInput Line + Current Roll
            public Dictionary<int, uint> SensorOrientationCurRoll = new Dictionary<int, uint>();

            //  VideoInput Line + Enum Rotation Index
            public Dictionary<int, int> SensorOrientationRotation = new Dictionary<int, int>();

            /// <summary>
            /// Clears only the format list; the two line dictionaries keep their entries.
            /// </summary>
            public void Clear()
            {
                VideoInputFormatExVerbose = null;
            }
        }

        #endregion

        #region Methods

        #region Mehtods_Init

        /// <summary>
        /// The reload timer starts only from OnValuesSaved and stops itself on its first tick; the
        /// online check timer polls after one second and is started only by the reload tick.
        /// </summary>
        public VideoInputFormat()
        {
            m_control = new Object();

            m_reloadTimer = new Timer();
            m_reloadTimer.Interval = DefaultReloadTimerInterval;
            m_reloadTimer.Tick += m_reloadTimer_Tick;

            m_checkOnlineTimer = new Timer();
            m_checkOnlineTimer.Interval = 1000;
            m_checkOnlineTimer.Tick += OnCheckOnlineTimer_Tick;
        }

        /// <summary>
        /// Decides whether a changed child needs confirmation, then saves; declining any prompt
        /// restores the shown values instead of saving.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            base.OnValueChanged(iDynControl);
            String iDynControlKey = GetKey(iDynControl);

            // Confirmation for a MaxFramerate change is asked only in the forms configuration;
            // elsewhere the change is saved directly.
            bool isForm = iDynControl.Info.IDynParentControl.ConfigType == ConfigType.Forms;

            // The button changes no value itself, so IsValueChanged is forced here to let
            // SaveValues run.
            if (iDynControlKey == CID_RotationButton)
            {
                IsValueChanged = true;
                m_rotationButtonActive = true;
            }

            if (iDynControlKey == CID_MaxFramerate)
            {
                // Declining calls Reset, which empties the caches, and OnValuesLoaded then
                // rebuilds them from the values the devices still hold, putting the controls back
                // to the device state.
                if (isForm)
                {
                    if (TopMostMessageBox.Show(ConfigXmlLibBase.InfoText.ChangingMaxFrameRate, tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                    {
                        Reset();
                        OnValuesLoaded();
                        return;
                    }
                }
            }
            else
            {
                // Every child except MaxFramerate goes through the reboot check below.
                if (iDynControlKey == CID_OutputLineCrop)
                {
                    m_cropChanged = true;
                }

                // Recomputed on every change, so a previous refusal or a completed reset does not
                // carry over.
                m_needReset = false;

                // Stops at the first device that needs a reboot; later devices are not checked
                // because one prompt covers all of them.
                foreach (IDevice device in m_devices)
                {
                    ValueCollection valueCollection;
                    m_deviceValueCollection.GetAddValueCollection(device, out valueCollection);

                    //  If Firmware Version below BE630, we don't have all commands
                    if (valueCollection != null && valueCollection.VideoInputFormatExVerbose != null)
                    {
                        foreach (ConfVideoInputFormatExVerboseItem videoInputFormatEx in valueCollection.VideoInputFormatExVerbose.Items)
                        {
                            // Only a BaseFramerate change against a verbose item with tag 0 is
                            // checked; such an item's RebootRequired flag sets m_needReset and
                            // raises the reload delay to 17000 ms for the save that follows.
                            if (videoInputFormatEx.Tag == 0 && iDynControl.Info.ControlID == CID_BaseFramerate)
                            {
                                m_needReset |= videoInputFormatEx.RebootRequired;
                                m_reloadTimerInterval = 17000;
                            }
                        }
                    }

                    if (m_needReset)
                        break;

                    // Besides the verbose flag, byte 7 of each line's current input format record
                    // is checked; any nonzero value there also requires a reboot, and records
                    // shorter than 8 bytes are ignored.
                    List<int> videoInputs = GetSelectedVideoInputs(device);

                    foreach (int numDescriptor in videoInputs)
                    {
                        byte[] bytes = null;
                        if (GetBytes(device.GetDeviceValue(OpVideoInputFormatEx), numDescriptor, ref bytes) && bytes.Length >= 8)
                        {
                            m_needReset |= (bytes[7] != 0);
                        }
                    }
                }

                // The prompt appears once for all devices; declining restores the loaded values
                // and returns without saving.
                if (m_needReset)
                {
                    if (TopMostMessageBox.Show(tr("To change this setting the device must be rebooted. Do you want to change the setting and reboot the device now?"), tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                    {
                        Reset();
                        OnValuesLoaded();
                        return;
                    }
                }
            }

            // Reached when no confirmation was needed or the user agreed; SaveValues itself
            // returns at once if nothing is marked changed.
            SaveValues();
        }
        #endregion

        #region Methods_ClassInfo

        /// <summary>
        /// Built lazily on first request and then reused by all instances.
        /// </summary>
        private static ClassInfo m_classInfo = null;
        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        /// <summary>
        /// Both factories ignore their arguments and return a fresh manager with its own timers.
        /// </summary>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new VideoInputFormat();
        }

        public static IDynControl CreateDynControlParams()
        {
            return new VideoInputFormat();
        }

        /// <summary>
        /// Registers the control under the layout name videoinputformat with the same factory for
        /// forms and web; CoverGroupOnError is passed as its only property.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("videoinputformat");
                m_classInfo.SetProperties(DCProperties.CoverGroupOnError);
                m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
                m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
            }
            return m_classInfo;
        }
        #endregion

        #region Methods_Load / Save

        /// <summary>
        /// Starts an asynchronous load: one load task per device, each finished in
        /// ValueForwarderDoneRead.
        /// </summary>
        public override void LoadValues()
        {
            // Without target devices nothing is requested and the controls keep their current
            // state.
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null)
                return;

            // Reset and the counter reset must come before the loop below, because
            // CreateForwarderValues increments the platform counters for each device.
            this.Reset();
            this.m_cpp14DevicesCount = 0;
            this.m_rtosDevicesCount = 0;
            m_readError = false;
            m_devices = Info.IDynParentControl.IResourceView.Targets.Devices.ToList();

            // One reply is expected per device; ValueForwarderDoneRead compares ReceivedCount with
            // this count.
            m_requestCount = m_devices.Count;
            m_fwVersionBe630 = RcppUtil.GetMaximalFirmwareVersion(m_devices) >= FwVersionCpp14Release;

            // A selection mixing firmware below and at or above FwVersionCpp14Release is locked
            // with a message, and the received event is raised at once so the layout does not wait
            // for replies that were never requested.
            if (RcppUtil.GetMinimalFirmwareVersion(m_devices) < FwVersionCpp14Release
                && m_fwVersionBe630)
            {
                string strLockMessage = tr("Not all of the selected devices have compatible firmware version.");
                foreach (KeyValuePair<string, IDynControl> pair in m_registeredControlsByKey)
                {
                    pair.Value.LockControl(strLockMessage);
                }
                SendEventValueReceived();
                return;
            }

            // Each task receives the table built for that device and reports back through
            // ValueForwarderDoneRead.
            foreach (IDevice device in m_devices)
            {
                new ValueForwarderLoadTask(this, device, CreateForwarderValues(device,GetSelectedVideoInputs(device)
                    ), ValueForwarderDoneRead);
            }
        }

        /// <summary>
        /// Builds the table of values to read for one device, keyed by tag code, each covering all
        /// selected lines; it also counts the device into a platform group as a side effect.
        /// </summary>
        private Hashtable CreateForwarderValues(IDevice device, List<int> numDescriptors)
        {
            Hashtable values = new Hashtable();
            ConfDeviceCapabilities caps;
            // Newer firmware reads the verbose format list and, when the device reports an IMU
            // tag, the sensor orientation; older firmware reads the current input format value
            // instead.
            if (m_fwVersionBe630)
            {
                values.Add(RcpPlusValue.GetRcppTagCode(OpVideoInputFormatExVerbose), new ForwarderValue(OpVideoInputFormatExVerbose, numDescriptors));
                if (device.Capabilities.TryGetRcpp(out caps) && caps.ImuTag > 0)
                    values.Add(RcpPlusValue.GetRcppTagCode(OpImuSensorOrientation), new ForwarderValue(OpImuSensorOrientation, numDescriptors));
            }
            else
                values.Add(RcpPlusValue.GetRcppTagCode(OpVideoInputFormatCur), new ForwarderValue(OpVideoInputFormatCur, numDescriptors));
            // The extended input format record is read for every device, since both loading and
            // saving decode and rewrite it.
            values.Add(RcpPlusValue.GetRcppTagCode(OpVideoInputFormatEx), new ForwarderValue(OpVideoInputFormatEx, numDescriptors));

            // Output settings are read only for devices whose capabilities report video out; a
            // device without RCP capabilities is counted in neither platform group.
            if (device.Capabilities.TryGetRcpp(out caps) && caps.Vout)
            {
                values.Add(RcpPlusValue.GetRcppTagCode(OpVideoOutputLineMode), new ForwarderValue(OpVideoOutputLineMode, numDescriptors));
                // CPP14, CPP15 and CPP16 devices read output standard options and line crop and
                // count as CPP14; the listed older platforms read the current output format and
                // count as Rtos; any other platform with video out adds only the line mode read.
                switch (device.TypeInfo.Platform)
                {
                    case DTPlatform.CPP14:
                    case DTPlatform.CPP16:
                    case DTPlatform.CPP15:
                        values.Add(RcpPlusValue.GetRcppTagCode(OpVideoOutStandardOptions), new ForwarderValue(OpVideoOutStandardOptions, numDescriptors));
                        values.Add(RcpPlusValue.GetRcppTagCode(OpOutputLineCrop), new ForwarderValue(OpOutputLineCrop, numDescriptors));
                        m_cpp14DevicesCount++;
                        break;
                    case DTPlatform.CPP3:
                    case DTPlatform.CPP4:
                    case DTPlatform.CPP5:
                    case DTPlatform.CPP6:
                    case DTPlatform.CPP7:
                    case DTPlatform.CPP7_3:
                        values.Add(RcpPlusValue.GetRcppTagCode(OpVideoOutputFormatCur), new ForwarderValue(OpVideoOutputFormatCur, numDescriptors));
                        m_rtosDevicesCount++;
                        break;
                }
            }
            return values;
        }

        /// <summary>
        /// Converts the child values into write commands for every device and selected line,
        /// bracketed by BeginSave and EndSave; each write increments m_requestCount.
        /// </summary>
        public override void SaveValues()
        {
            if (!IsValueChanged)
                return;

            // Stops a pending reload so it does not fire in the middle of a new save.
            m_reloadTimer.Stop();

            // By default the only candidate format is the one chosen in BaseFramerate.
            string ips = GetSlave(CID_BaseFramerate).ValueString;
            byte[] formats = new byte[] { GuardedConvert.ToByte(ips) };
            string resolution = String.Empty;
            // Stays true unless MaxFramerate supplies the candidates; when false, only the first
            // candidate format is written and rotation handling is skipped.
            bool formatToSet = true;

            // Minus one means the EIS child is missing or mixed, and the EIS bit in the record is
            // then left as read.
            int eisVal = -1;
            if (SlaveExists(CID_EIS))
            {
                IDynControl slaveEis = GetSlave(CID_EIS);
                if (!slaveEis.MultipleValue)
                    eisVal = GuardedConvert.ToInt32(slaveEis.ValueString);
            }

            IDynControl iDynControl;
            // A changed, single MaxFramerate value such as 1280x720 with formats {25000@7,
            // 50000@9, 30000@8} yields candidates [9, 8, 7], ordered from highest rate down.
            if (this.m_registeredControlsByKey.TryGetValue(CID_MaxFramerate, out iDynControl) && iDynControl.IsValueChanged && !iDynControl.MultipleValue)
            {
                resolution = iDynControl.ValueString;
                if (!String.IsNullOrEmpty(resolution))
                {
                    foreach (KeyValuePair<Resolution, List<FPSInfo>> pair in m_frameRatesForResolution)
                    {
                        if (pair.Key.ToString() == resolution)
                        {
                            formats = pair.Value.OrderByDescending(k => k.FPS).Select(fps => (byte)fps.Format).ToArray();
                            break;
                        }
                    }
                }
                formatToSet = false;
            }
            // Shown before the writes start; OnValuesSaved decides later whether a reset or a
            // reload follows.
            SetStatus(Design.IxdalinStyle2018.ControlStatus.Warning, tr("Save settings and wait until the device is finished..."), null);

            SetErrorMessageInGroup(ParentControl);

            IsValueChanged = false;

            BeginSave();

            byte[] bytes = null;
            // Declared outside the loops, so a rotation or crop bit computed for one line is still
            // present for the next line when the switch below matches no case.
            byte rotation = 0, rotationCropBit = 0;
            int rotationValue = -1, mirrorValue = -1;

            // Rotation and mirror are read only on newer firmware; a mixed or empty child leaves
            // minus one, meaning not set.
            if (m_fwVersionBe630)
            {
                if (!GetSlave(CID_RotateImage).MultipleValue)
                {
                    string strValue = GetSlave(CID_RotateImage).ValueString;
                    if (!String.IsNullOrEmpty(strValue))
                        rotationValue = GuardedConvert.ToInt32(strValue);
                }

                if (!GetSlave(CID_MirrorImage).MultipleValue)
                {
                    string strValue = GetSlave(CID_MirrorImage).ValueString;
                    if (!String.IsNullOrEmpty(strValue))
                        mirrorValue = GuardedConvert.ToBoolean(strValue) == true ? 1 : 0;
                }
            }

            foreach (IDevice device in m_devices)
            {
                List<int> videoInputs = GetSelectedVideoInputs(device);

                foreach (int numDescriptor in videoInputs)
                {

                    ValueCollection valueCollection;
                    // A line is written only when its current record can be read, there is at
                    // least one candidate format and the device has a cached collection from the
                    // load.
                    if (GetBytes(device.GetDeviceValue(OpVideoInputFormatEx), numDescriptor, ref bytes) && formats.Length > 0 && m_deviceValueCollection.GetValueCollection(device, out valueCollection))
                    {
                        bool formatToSetEx = formatToSet;
                        // On newer firmware with no single rotation value the extended path is
                        // skipped and only the format byte is replaced.
                        if (m_fwVersionBe630 && formatToSetEx && rotationValue < 0) formatToSetEx = false;

                        int curRotation = rotationValue;
                        uint currentlySensorRotation;
                        // With the rotation button used, a line that has a sensor roll takes that
                        // roll as its rotation; lines without one keep the RotateImage value.
                        if (m_rotationButtonActive && valueCollection.SensorOrientationCurRoll.TryGetValue(numDescriptor, out currentlySensorRotation) && currentlySensorRotation >= 0)
                        {
                            curRotation = (int)currentlySensorRotation;
                        }

                        if (m_fwVersionBe630 && formatToSetEx)
                        {
                            // Rotation byte is index times two plus the mirror bit, so 90 degrees
                            // mirrored is 3; the crop bit is the union of the unmirrored and
                            // mirrored masks for that angle, for 90 degrees 4 plus 8, giving 12.
                            switch (curRotation)
                            {
                                case 0:
                                    rotation = (byte)((mirrorValue == 1) ? 1 : 0);
                                    rotationCropBit = 3;
                                    break;
                                case 90:
                                    rotation = (byte)((mirrorValue == 1) ? 3 : 2);
                                    rotationCropBit = 12;
                                    break;
                                case 180:
                                    rotation = (byte)((mirrorValue == 1) ? 5 : 4);
                                    rotationCropBit = 48;
                                    break;
                                case 270:
                                    rotation = (byte)((mirrorValue == 1) ? 7 : 6);
                                    rotationCropBit = 192;
                                    break;
                            }

                            // Collects the frame rates of the candidate formats, so the search
                            // below may choose another format with the same rate that supports the
                            // requested angle.
                            List<uint> framerates = new List<uint>();
                            foreach (ConfVideoInputFormatExVerboseItem item in valueCollection.VideoInputFormatExVerbose.Items)
                            {
                                if (formats.Contains((byte)item.Id))
                                {
                                    framerates.Add(item.FramerateInMHz);
                                }
                            }

                            // Among formats with a collected rate that allow the angle, the first
                            // candidate wins if present; otherwise the last match is kept, and 0
                            // remains when nothing matches.
                            byte format = 0;
                            foreach (ConfVideoInputFormatExVerboseItem item in valueCollection.VideoInputFormatExVerbose.Items)
                            {
                                if (framerates.Contains(item.FramerateInMHz) && (item.RotationOptions & rotationCropBit) > 0)
                                {
                                    byte curFormat = (byte)item.Id;
                                    if (curFormat == formats[0])
                                    {
                                        format = curFormat;
                                        break;
                                    }
                                    format = curFormat;
                                }
                            }
                            // Byte 0 is cleared, byte 1 gets the format, byte 2 the rotation and,
                            // when EIS is set, bit 0 of byte 3; the remaining bytes are sent as
                            // read.
                            bytes[0] = 0;
                            bytes[1] = format;
                            bytes[2] = rotation;
                            if (eisVal >= 0)
                                ByteTools.SetBit(0, (eisVal > 0), ref bytes[3]);
                        }
                        else
                        {
                            // Here only the format byte changes, so rotation, mirror and EIS stay
                            // as the device reported them.
                            bytes[0] = 0;
                            bytes[1] = formats[0];
                        }

                        m_requestCount++;
                        // The longer write timeout of 17000 ms applies only to the input format
                        // write; the output writes use the default options.
                        var writeTimeout = GetValueOptions();
                        writeTimeout.WriteTimeout = 17000;
                        device.WriteDeviceValue(OpVideoInputFormatExSet, (ushort)numDescriptor, bytes, writeTimeout);

                        // Stays false unless the crop child itself is marked changed, so a crop
                        // write triggered by m_cropChanged alone sends false.
                        bool outputLineCrop = false;

                        if (m_cropChanged)
                        {
                            IDynControl slave = GetSlave(CID_OutputLineCrop);
                            if (slave.IsValueChanged)
                            {
                                outputLineCrop = GuardedConvert.ToByte(slave.ValueString) > 0;
                            }
                        }

                        // Read for each line, although the value comes from the single
                        // AnalogOutput child.
                        byte analogOutputFormatValue = GuardedConvert.ToByte(GetSlave(CID_AnalogOutput).ValueString);

                        // A Multiple selection writes no output settings at all.
                        switch (GetOutputFormat())
                        {
                            case OutputFormatCommandSetEn.Rtos:

                                // On Rtos devices 254 and 255 go straight into the line mode; any
                                // other value sets line mode 0 and then writes the value as the
                                // current output format.
                                if (analogOutputFormatValue == 255 || analogOutputFormatValue == 254)
                                {
                                    // мы хотим выключить вывод или перевести его в automatic mode
                                    m_requestCount++;
                                    device.WriteDeviceValue(OpVideoOutputLineModeSet, (ushort)numDescriptor, analogOutputFormatValue, GetValueOptions());
                                    break;
                                }

                                //VideoOutputLineMode
                                m_requestCount++;
                                device.WriteDeviceValue(OpVideoOutputLineModeSet, (ushort)numDescriptor, 0, GetValueOptions());

                                //VideoOutputFormatCur  
                                m_requestCount++;
                                device.WriteDeviceValue(OpVideoOutputFormatCurSet, (ushort)numDescriptor, analogOutputFormatValue, GetValueOptions());
                                break;
                            // On CPP14-group devices the chosen value goes directly into the line
                            // mode, followed by the crop flag when the crop child changed.
                            case OutputFormatCommandSetEn.CPP14:
                                m_requestCount++;
                                device.WriteDeviceValue(OpVideoOutputLineModeSet, (ushort)numDescriptor, analogOutputFormatValue, GetValueOptions());
                                if (m_cropChanged)
                                {
                                    m_requestCount++;
                                    device.WriteDeviceValue(OpOutputLineCropSet, (ushort)numDescriptor, outputLineCrop, GetValueOptions());
                                }
                                break;
                        }
                    }
                }
            }
            // Every write issued above is counted in m_requestCount, which the base class can use
            // to know when all writes are done.
            EndSave();

        }
        #endregion

        #region Methods_Control

        /// <summary>
        /// Clears the caches and the flags set by edits and restores the default reload delay;
        /// m_readError and the platform counters are cleared only by LoadValues.
        /// </summary>
        public override void Reset()
        {
            foreach (var item in m_frameRatesForResolution)
            {
                item.Value.Clear();
            }
            m_frameRatesForResolution.Clear();
            m_deviceValueCollection.Clear();
            this.m_rotationButtonActive = false;
            this.m_reloadTimerInterval = DefaultReloadTimerInterval;
            this.m_cropChanged = false;
            base.Reset();
        }

        /// <summary>
        /// Called once per device load task; when frozen the reply is dropped without being
        /// counted.
        /// </summary>
        private void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
        {
            if (State == ControlState.Freeze)
                return;
            // Any receive error in any reply latches m_readError for the whole load.
            foreach (KeyValuePair<UInt16, ForwarderValue> pair in args.Values)
            {
                if (pair.Value.RcpPlusValueStatus.ReceiveError > 0)
                    m_readError = true;
            }
            ReceivedCount++;
            // Acts only on the last expected reply; on error it sets ReadWriteError and does not
            // raise the received event.
            if (ReceivedCount == RequestCount)
            {
                bool readError = m_readError;
                // The inner loop checks the last reply's values once per device, adding nothing
                // when an earlier reply already set the error.
                foreach (IDevice d in m_devices)
                {
                    if (!readError)
                    {
                        foreach (KeyValuePair<UInt16, ForwarderValue> pair in args.Values)
                        {
                            if (pair.Value.RcpPlusValueStatus.ReceiveError > 0)
                            {
                                ReadWriteError = true;
                                readError = true;
                            }
                        }
                    }
                }
                if (readError)
                {
                    ReadWriteError = true;
                    return;
                }
                SendEventValueReceived();
            }
        }

        /// <summary>
        /// Stopping the reload timer here also cancels a reload scheduled by a save.
        /// </summary>
        public override void Freeze(bool on)
        {
            base.Freeze(on);
            m_freeze = on;
            m_reloadTimer.Stop();
        }

        /// <summary>
        /// A save marked as needing a reboot resets the devices and shows the reset message;
        /// otherwise the reload timer starts with the delay chosen during the edit.
        /// </summary>
        protected override void OnValuesSaved()
        {
            SavedCount = 0;
            if (m_needReset)
            {
                m_needReset = false;
                DeviceTools.ResetDevices(Info.IDynParentControl.IResourceView, 0);
                Info.IDynParentControl.ShowResetDevicesMessage(null);
            }
            else
            {
                m_reloadTimer.Interval = m_reloadTimerInterval;
                m_reloadTimer.Start();
            }
        }
        #endregion

        #region Methods_Helpers

        /// <summary>
        /// All texts of this control are translated in the VideoInputFormat context.
        /// </summary>
        private static string tr(string text)
        {
            return Translator.Translate("VideoInputFormat", text);
        }

        /// <summary>
        /// Answers two text queries from the layout; any other key, or a query that finds nothing,
        /// returns an empty string.
        /// </summary>
        public override object Get(string key)
        {
            string value = string.Empty;
            if (key.StartsWith(rotationByID))
            {
                byte format = 0;
                bool mirror = false;
                IDynControl mirrorImageSlave = GetSlave(CID_MirrorImage);
                // On newer firmware the mirror state comes from the MirrorImage child; on older
                // firmware it stays false.
                if (m_fwVersionBe630)
                {
                    bool.TryParse(mirrorImageSlave.ValueString, out mirror);
                }

                List<uint> rotations = null;
                // A suffix that is not a byte, such as rotationsForId_x, returns an empty string.
                if (byte.TryParse(key.Substring(rotationByID.Length), out format))
                {
                    foreach (IDevice device in m_devices)
                    {
                        List<int> videoInputs = GetSelectedVideoInputs(device);

                        foreach (int numDescriptor in videoInputs)
                        {
                            // When the mirror child is mixed, each line's own mirror bit is read
                            // from the device instead.
                            if (m_fwVersionBe630 && mirrorImageSlave.MultipleValue)
                            {
                                byte tempFormat;
                                TryGetFormatMirror(device, numDescriptor, out tempFormat, out mirror);
                            }

                            // The first line sets the list and each further line narrows it by
                            // intersection, so only rotations every line allows remain.
                            List<uint> deviceRotations = GetRotations(device, format, mirror);
                            if (rotations == null)
                            {
                                rotations = deviceRotations;
                            }
                            else
                            {
                                rotations = rotations.Intersect(deviceRotations).ToList();
                            }
                        }
                    }
                }

                // Joined with bars, for example 0|180.
                if (rotations != null && rotations.Count > 0)
                {
                    value = String.Join("|", rotations.Select(r => r.ToString()));
                }
            }

            // fps returns the text after the current BaseFramerate value and an equals sign in the
            // first matching value map key; with value 11 the key must start with 11=.
            if (key == fps)
            {
                string fpsFormatStartsWith = GetSlave(CID_BaseFramerate).ValueString + "=";
                if (m_vmcBaseFramerate != null)
                {
                    foreach (KeyValuePair<String, Int32> pair in m_vmcBaseFramerate.Items)
                    {
                        if (pair.Key.StartsWith(fpsFormatStartsWith))
                        {
                            value = pair.Key.Substring(fpsFormatStartsWith.Length);
                            break;
                        }
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Returns the angles from possibleRotations whose mask bit, mirrored or not, is set in the
        /// RotationOptions of the given format on this device.
        /// </summary>
        private List<uint> GetRotations(IDevice device, byte format, bool mirror)
        {
            //If mirror and rotate are activ at the same time not correct picture
            //No rotate      mirror rotate
            //FormatFlagRotation1        2    
            //FormatFlagRotation90       4          8
            //FormatFlagRotation180      16        32
            //FormatFlagRotation270      64       128
            List<uint> result = new List<uint>();

            ValueCollection valueCollection = null;
            // Devices with no cached collection or no verbose list, as on older firmware, yield an
            // empty list.
            if (!m_deviceValueCollection.GetValueCollection(device, out valueCollection) || valueCollection == null || valueCollection.VideoInputFormatExVerbose == null)
                return result;

            // Only the first item with a matching ID counts; an unknown ID yields an empty list.
            ConfVideoInputFormatExVerboseItem item = valueCollection.VideoInputFormatExVerbose.Items.FirstOrDefault(x => (byte)x.Id == format);
            if (item == null)
                return result;
            int rotationFilter = item.RotationOptions;

            foreach (var rotation in possibleRotations)
            {
                // Example: RotationOptions 0x15 unmirrored matches 1, 4 and 16, giving 0, 90 and
                // 180 degrees.
                byte rotationByte = (mirror ? rotateFilterMirror[rotation] : rotateFilterNoMirror[rotation]);
                if ((rotationFilter & rotationByte) > 0)
                {
                    result.Add(rotation);
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the current format from byte 1 of the line's input format record and, on newer
        /// firmware, the mirror state from the low bit of byte 2; returns false with format 0 and
        /// no mirror when the record is missing.
        /// </summary>
        private bool TryGetFormatMirror(IDevice device, int line, out byte format, out bool mirror)
        {
            format = 0; mirror = false;
            byte[] bytes = null;
            if (!GetBytes(device.GetDeviceValue(OpVideoInputFormatEx), line, ref bytes))
                return false;
            format = bytes[1];
            if (m_fwVersionBe630)
            {
                mirror = bytes[2] % 2 == 1;
            }
            return true;
        }

        /// <summary>
        /// Builds the RotateImage value map from the rotations every selected line supports, for
        /// example 0=0 degree|180=180 degree.
        /// </summary>
        private string GetRotataionsValueMap()
        {
            //Only shows Rotation that is supported by all devices
            List<uint> valueResult = null;
            foreach (IDevice device in m_devices)
            {
                List<int> videoInputs = GetSelectedVideoInputs(device);
                GetRotationsValues(device, videoInputs, ref valueResult);
            }

            StringBuilder rotationVM = new StringBuilder();
            foreach (var item in valueResult)
            {
                if (rotationVM.Length > 0)
                    rotationVM.Append("|");
                rotationVM.Append(String.Format("{0}=", item) + String.Format(tr("{0} degree"), item));
            }
            return rotationVM.ToString();
        }

        /// <summary>
        /// Intersects the rotations allowed by each line's current format and mirror state into
        /// result; a null result means no line has been seen yet, unlike an empty list, which means
        /// none is allowed.
        /// </summary>
        private void GetRotationsValues(IDevice device, List<int> videoInputs, ref List<uint> result)
        {
            foreach (int video in videoInputs)
            {
                bool mirror;
                byte format;
                // The return value is ignored, so a line without a record is looked up as format
                // 0.
                TryGetFormatMirror(device, video, out format, out mirror);

                List<uint> tempResult = GetRotations(device, format, mirror);
                if (result == null)
                {
                    result = tempResult;
                }
                else
                {
                    result = result.Intersect(tempResult).ToList();
                }
            }
        }

        /// <summary>
        /// The device argument is not consulted: every device gets the IDs of all non-virtual
        /// target cameras, in that order.
        /// </summary>
        private List<int> GetSelectedVideoInputs(IDevice device)
        {
            List<int> videoInputs = new List<int>();

            //add line for IQeyes Camera
            foreach (ISubDevice subDevice in Info.IDynParentControl.IResourceView.Targets.Cameras)
            {
                if (subDevice.VirtualLine)
                    continue; //вирт. линию настраивать нам не нужно

                videoInputs.Add(subDevice.ID);
            }
            return videoInputs;
        }

        /// <summary>
        /// Rebuilds all child values after a load: two passes over devices and lines, then one
        /// block per child, ending with the output section, which may return early.
        /// </summary>
        protected override void OnValuesLoaded()
        {
            // Unlocks the children, including after a lock applied by LoadValues to a mixed
            // firmware selection.
            LockControls(false);
            byte[] bytes = null;
            m_vmcBaseFramerate = new ValueMapCreator();

            // These containers collect one value per line across all devices; their MultipleValue
            // flag decides whether a child shows a mixed state.
            Collections.ValueContainer.ByteValueContainer numFormat = new Collections.ValueContainer.ByteValueContainer();
            Collections.ValueContainer.Int32ValueContainer rotation = new Collections.ValueContainer.Int32ValueContainer();
            Collections.ValueContainer.BoolValueContainer mirror = new Collections.ValueContainer.BoolValueContainer();
            Collections.ValueContainer.BoolValueContainer rotateImageEnable = new Collections.ValueContainer.BoolValueContainer();
            Collections.ValueContainer.BoolValueContainer eisAvailable = new Collections.ValueContainer.BoolValueContainer();
            Collections.ValueContainer.BoolValueContainer eisEnable = new Collections.ValueContainer.BoolValueContainer();
            Collections.ValueContainer.StringValueContainer rotationText = new Collections.ValueContainer.StringValueContainer();

            //dynamischer Value
            m_frameRatesForResolution = new Dictionary<Resolution, List<FPSInfo>>();

            // First pass: current format, rotation, mirror, EIS and sensor roll from each line's
            // input format record.
            foreach (IDevice dev in m_devices)
            {
                ValueCollection valueCollection;
                m_deviceValueCollection.GetAddValueCollection(dev, out valueCollection);

                List<int> videoInputs = GetSelectedVideoInputs(dev);

                foreach (int numDescriptor in videoInputs)
                {
                    // Records shorter than 4 bytes are skipped because bytes 1 to 3 are read
                    // below.
                    if (GetBytes(dev.GetDeviceValue(OpVideoInputFormatEx), numDescriptor, ref bytes)
                        && bytes != null && bytes.Length >= 4)
                    {
                        int curRotation = 0;
                        numFormat.Value = bytes[1];
                        if (m_fwVersionBe630)
                        {
                            // Byte 2 value 5 gives index 2, so 180 degrees, and mirrored because 5
                            // is odd; this expects byte 2 below 8 so the index stays within the
                            // four angles.
                            rotation.Value = curRotation = (int)possibleRotations[bytes[2] / 2];
                            mirror.Value = bytes[2] % 2 == 1;

                            if (!valueCollection.SensorOrientationRotation.ContainsKey(numDescriptor))
                            {
                                valueCollection.SensorOrientationRotation.Add(numDescriptor, curRotation);
                            }
                            else
                            {
                                valueCollection.SensorOrientationRotation[numDescriptor] = curRotation;
                            }
                        }
                        eisEnable.Value = (bytes[3] & 0x1) > 0;

                        // Reuses the bytes buffer, which now holds the orientation record and no
                        // longer the format record.
                        if (GetBytes(dev.GetDeviceValue(OpImuSensorOrientation), numDescriptor, ref bytes))
                        {
                            ConfSensorOrientation sensorOrientation = new ConfSensorOrientation(bytes);
                            SensorOrientationItem roll;
                            // Only a roll item with exactly two values is used, and the first of
                            // them is taken as the angle.
                            if (sensorOrientation.Items.Count > 0 && sensorOrientation.Items.TryGetValue(SensorOrientationTagEn.Roll, out roll) && roll.Values.Count == 2)
                            {
                                uint value = roll.Values[0];
                                // Rounds to the nearest quarter turn using round-half-to-even: 100
                                // gives 90, 135 gives 180, 45 gives 0, and 330 gives 360, which
                                // the next line turns into 0.
                                value = (uint)(Math.Round(value / 90.0) * 90);
                                if (value == 360) value = 0;
                                if (!valueCollection.SensorOrientationCurRoll.ContainsKey(numDescriptor))
                                {
                                    valueCollection.SensorOrientationCurRoll.Add(numDescriptor, value);
                                }
                                else
                                {
                                    valueCollection.SensorOrientationCurRoll[numDescriptor] = value;
                                }
                            }
                        }
                    }
                }
            }

            // Second pass: parses the format list of each line and fills the resolution map and
            // the BaseFramerate value map.
            foreach (IDevice dev in m_devices)
            {
                ValueCollection valueCollection=null;
                m_deviceValueCollection.GetAddValueCollection(dev, out valueCollection);

                List<int> videoInputs = GetSelectedVideoInputs(dev);

                foreach (int numDescriptor in videoInputs)
                {
                    if (GetBytes(dev.GetDeviceValue(OpVideoInputFormatEx), numDescriptor, ref bytes))
                    {
                        // Newer firmware uses the verbose list; older firmware falls back to a
                        // count-prefixed list of format IDs.
                        if (m_fwVersionBe630)
                        {
                            if (GetBytes(dev.GetDeviceValue(OpVideoInputFormatExVerbose), numDescriptor, ref bytes))
                            {
                                bool rotate = false;
                                valueCollection.VideoInputFormatExVerbose = new ConfVideoInputFormatExVerbose(bytes);
                                // Despite its name, this flag is passed to the label builder as
                                // showResolution, so true means resolutions appear in the labels.
                                bool hideResolution = true;
                                switch (dev.TypeInfo.DeviceType)
                                {
                                    case DeviceType.Initiator:
                                        hideResolution = false;
                                        break;
                                }

                                // For CPP7 lite to hide resolutions.
                                if (dev.TypeInfo.ProductID == 99)
                                {
                                    hideResolution = false;
                                }
                                // With more than one format, the flag is recomputed: it becomes
                                // true only if some adjacent pair differs in size, so a list of
                                // one size omits resolutions; showUniqueHDR turns true when
                                // adjacent items differ in HDR settings.
                                bool showUniqueHDR = false;
                                if (valueCollection.VideoInputFormatExVerbose.Items.Count > 1)
                                {
                                    hideResolution = false;
                                    showUniqueHDR = false;
                                    for (int i = 1; i < valueCollection.VideoInputFormatExVerbose.Items.Count; i++)
                                    {
                                        ConfVideoInputFormatExVerboseItem item = valueCollection.VideoInputFormatExVerbose.Items[i - 1];
                                        ConfVideoInputFormatExVerboseItem item2 = valueCollection.VideoInputFormatExVerbose.Items[i];
                                        Resolution res1 = new Resolution(item.Width, item.Height),
                                            res2 = new Resolution(item2.Width, item2.Height);
                                        if (res1.W != res2.W || res1.H != res2.H)
                                            hideResolution = true;

                                        if (item.NrOfHDRExposure != item2.NrOfHDRExposure || item.HDRXMode != item2.HDRXMode)
                                            showUniqueHDR = true;
                                    }
                                }
                                // Also forces the extended label builder below, which applies to
                                // the same firmware threshold.
                                bool showAispInformation = dev.SWVersionInt >= FwVersionExtendedFormatLabels;
                                foreach (ConfVideoInputFormatExVerboseItem item in valueCollection.VideoInputFormatExVerbose.Items)
                                {
                                    // Formats with equal size share one entry; the FPSInfo list
                                    // keeps the device's item order.
                                    Resolution res = new Resolution(item.Width, item.Height);
                                    if (!m_frameRatesForResolution.ContainsKey(res))
                                        m_frameRatesForResolution.Add(res, new List<FPSInfo>());
                                    m_frameRatesForResolution[res].Add(new FPSInfo((ushort)item.Id, item.FramerateInMHz));

                                    string fpsLabelText = "";
                                    if (dev.SWVersionInt >= FwVersionExtendedFormatLabels)
                                    {
                                        fpsLabelText = GetVideoInputFormatLabel(item, hideResolution, showUniqueHDR, showAispInformation);
                                    }
                                    else
                                    {
                                        fpsLabelText = GetVideoInputFormatLabelLegacy(item, showUniqueHDR);
                                    }

                                    // Stabilisation is offered only when all lines share one
                                    // format and that format reports EIS; the item matching the
                                    // current format decides.
                                    if (numFormat.MultipleValue)
                                    {
                                        eisAvailable.Value = false;
                                    }
                                    else if (numFormat.Value == item.Id)
                                    {
                                        eisAvailable.Value = item.ElectronicImageStabiliziation;
                                    }

                                    // With a single rotation and mirror state, only formats whose
                                    // RotationOptions allow that orientation are offered; with
                                    // mixed states every format is offered.
                                    byte rotationOption = item.RotationOptions;

                                    if (!rotation.MultipleValue && !mirror.MultipleValue)
                                    {
                                        int curRot = rotation.Value;
                                        bool curMirror = mirror.Value;

                                        // An angle missing from the table leaves the filter at 0,
                                        // so no format passes and none is added.
                                        byte rotationFilter = 0;
                                        (curMirror ? rotateFilterMirror : rotateFilterNoMirror).TryGetValue((uint)curRot, out rotationFilter);

                                        // Example: current 90 degrees unmirrored gives filter 4,
                                        // so an item with RotationOptions 0x05 is offered and one
                                        // with 0x01 is not.
                                        if ((rotationOption & rotationFilter) > 0)
                                        {
                                            m_vmcBaseFramerate.Add(fpsLabelText, item.Id.ToString());
                                        }
                                    }
                                    else
                                    {
                                        m_vmcBaseFramerate.Add(fpsLabelText, item.Id.ToString());
                                    }

                                    // 0xAA is the union of all mirrored masks, so any format that
                                    // allows some mirrored orientation makes the mirror option
                                    // available.
                                    if ((item.RotationOptions & 0xAA) > 0)
                                        rotate = true;
                                }
                                // Aggregated per line, so lines that disagree make this container
                                // mixed and hide the mirror row below.
                                rotateImageEnable.Value = rotate;
                            }
                        }
                        else if (GetBytes(dev.GetDeviceValue((UInt16)0x0B9B), numDescriptor, ref bytes))
                        {
                            // Byte 0 gives the number of format IDs that follow; each known ID
                            // adds a fixed resolution, a rate in thousandths of fps and a label to
                            // the maps.
                            for (int i = 0; i < bytes[0]; i++)
                            {
                                //bytes[0] number of subsequent bytes
                                Resolution r = null;

                                uint rate = 0;

                                byte byteRaw = bytes[i + 1];

                                // IDs not listed here leave r null and are skipped entirely.
                                switch (byteRaw)
                                {
                                    case 3:
                                        r = new Resolution(640, 480);
                                        rate = 30000;
                                        m_vmcBaseFramerate.Add(tr("30 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 7:
                                        r = new Resolution(1280, 720);
                                        rate = 25000;
                                        m_vmcBaseFramerate.Add(tr("25 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 8:
                                        r = new Resolution(1280, 720);
                                        rate = 30000;
                                        m_vmcBaseFramerate.Add(tr("30 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 9:
                                        r = new Resolution(1280, 720);
                                        rate = 50000;
                                        m_vmcBaseFramerate.Add(tr("50 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 10:
                                        r = new Resolution(1280, 720);
                                        rate = 60000;
                                        m_vmcBaseFramerate.Add(tr("60 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 11:
                                        r = new Resolution(1920, 1080);
                                        rate = 25000;
                                        m_vmcBaseFramerate.Add(tr("25 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 12:
                                        r = new Resolution(1920, 1080);
                                        rate = 30000;
                                        m_vmcBaseFramerate.Add(tr("30 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 13:
                                        r = new Resolution(2592, 1944);
                                        rate = 12000;
                                        m_vmcBaseFramerate.Add(tr("12 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 14:
                                        r = new Resolution(1440, 1080);
                                        rate = 25000;
                                        m_vmcBaseFramerate.Add(tr("25 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 15:
                                        r = new Resolution(1440, 1080);
                                        rate = 30000;
                                        m_vmcBaseFramerate.Add(tr("30 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 16:
                                        r = new Resolution(640, 480);
                                        rate = 25000;
                                        m_vmcBaseFramerate.Add(tr("25 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 17:
                                        r = new Resolution(1280, 1024);
                                        rate = 25000;
                                        m_vmcBaseFramerate.Add(tr("25 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 18:
                                        r = new Resolution(1280, 1024);
                                        rate = 30000;
                                        m_vmcBaseFramerate.Add(tr("30 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 19:
                                        r = new Resolution(2704, 2032);
                                        rate = 25000;
                                        m_vmcBaseFramerate.Add(tr("25 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 20:
                                        r = new Resolution(2704, 2032);
                                        rate = 30000;
                                        m_vmcBaseFramerate.Add(tr("30 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 21:
                                        r = new Resolution(2992, 1680);
                                        rate = 25000;
                                        m_vmcBaseFramerate.Add(tr("25 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 22:
                                        r = new Resolution(2992, 1680);
                                        rate = 30000;
                                        m_vmcBaseFramerate.Add(tr("30 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 23:
                                        r = new Resolution(3840, 2160);
                                        rate = 15000;
                                        m_vmcBaseFramerate.Add(tr("15 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 24:
                                        r = new Resolution(3840, 2160);
                                        rate = 25000;
                                        m_vmcBaseFramerate.Add(tr("25 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 25:
                                        r = new Resolution(3840, 2160);
                                        rate = 30000;
                                        m_vmcBaseFramerate.Add(tr("30 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 26:
                                        r = new Resolution(4000, 3000);
                                        rate = 15000;
                                        m_vmcBaseFramerate.Add(tr("15 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 27:
                                        r = new Resolution(4000, 3000);
                                        rate = 20000;
                                        m_vmcBaseFramerate.Add(tr("20 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 28:
                                        r = new Resolution(1280, 960);
                                        rate = 25000;
                                        m_vmcBaseFramerate.Add(tr("25 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 29:
                                        r = new Resolution(1280, 960);
                                        rate = 30000;
                                        m_vmcBaseFramerate.Add(tr("30 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 30:
                                        r = new Resolution(3648, 2160);
                                        rate = 12500;
                                        m_vmcBaseFramerate.Add(tr("12.5 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 31:
                                        r = new Resolution(3648, 2160);
                                        rate = 25000;
                                        m_vmcBaseFramerate.Add(tr("25 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 32:
                                        r = new Resolution(3648, 2160);
                                        rate = 30000;
                                        m_vmcBaseFramerate.Add(tr("30 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 33:
                                        r = new Resolution(2640, 2640);
                                        rate = 12500;
                                        m_vmcBaseFramerate.Add(tr("12.5 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 34:
                                        r = new Resolution(2640, 2640);
                                        rate = 25000;
                                        m_vmcBaseFramerate.Add(tr("25 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 35:
                                        r = new Resolution(2640, 2640);
                                        rate = 30000;
                                        m_vmcBaseFramerate.Add(tr("30 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;

                                    case 36:
                                        r = new Resolution(1792, 1792);
                                        rate = 15000;
                                        m_vmcBaseFramerate.Add(tr("15 ips"), ((int)(bytes[i + 1])).ToString());
                                        break;
                                }


                                // Known legacy IDs join the same resolution map as verbose
                                // formats, so MaxFramerate works on both firmware paths.
                                if (r != null)
                                {
                                    FPSInfo fpsInfo = new FPSInfo(bytes[i + 1], rate);
                                    if (!m_frameRatesForResolution.ContainsKey(r))
                                        m_frameRatesForResolution.Add(r, new List<FPSInfo>());

                                    m_frameRatesForResolution[r].Add(fpsInfo);
                                }
                            }
                        }
                    }

                }
            }

            // MaxFramerate is offered only when the formats span more than one resolution;
            // otherwise it is disabled and hidden.
            if (this.m_registeredControlsByKey.ContainsKey(CID_MaxFramerate))
            {
                IDynControl slave = GetSlave(CID_MaxFramerate);
                if (m_frameRatesForResolution.Count > 1)
                {
                    if (!numFormat.MultipleValue)
                    {
                        //Set FPS to selected Format

                        foreach (KeyValuePair<Resolution, List<FPSInfo>> pair in m_frameRatesForResolution)
                        {
                            // The BaseFramerate map is rebuilt to list only the formats that share
                            // a resolution with the current format; if the current ID appears
                            // under several resolutions, the last one iterated wins.
                            bool contains = false;
                            foreach (FPSInfo fpsInfo in pair.Value)
                            {
                                if (fpsInfo.Format == numFormat.Value)
                                {
                                    contains = true;
                                    break;
                                }
                            }
                            if (contains)
                            {
                                m_vmcBaseFramerate = new ValueMapCreator();
                                foreach (FPSInfo fpsInfo in pair.Value)
                                {
                                    // Rates are shown in fps with at most one decimal, for example
                                    // 12500 as 12.5 fps.
                                    m_vmcBaseFramerate.Add(String.Format(tr("{0} fps"), (Convert.ToDecimal(fpsInfo.FPS) / 1000).ToString("0.#")), fpsInfo.Format.ToString());
                                }
                            }
                        }

                        // Lists resolutions tallest first with their rates, for example 25/50 fps
                        // (up to 1280x720), each with the resolution text as its value.
                        ValueMapCreator vmcFramerate = new ValueMapCreator();
                        String currentFPSKey = string.Empty;
                        foreach (KeyValuePair<Resolution, List<FPSInfo>> pair in m_frameRatesForResolution.OrderByDescending(k => k.Key.H))
                        {
                            #region formatierung

                            StringBuilder fpsStringBuilder = new StringBuilder();
                            foreach (FPSInfo fps in pair.Value)
                            {
                                if (fpsStringBuilder.Length > 0)
                                    fpsStringBuilder.Append("/");
                                fpsStringBuilder.Append((Convert.ToDecimal(fps.FPS) / 1000).ToString("0.#"));
                                // The resolution containing the current format becomes the
                                // selected value; if none contains it, the selection is empty.
                                if (fps.Format == numFormat.Value)
                                {
                                    currentFPSKey = pair.Key.ToString();
                                }
                            }
                            vmcFramerate.Add(String.Format(tr("{0} fps (up to {1})"), fpsStringBuilder.ToString(), pair.Key.ToString()), pair.Key.ToString());

                            #endregion

                        }

                        slave.SetAttribute("valuemap", vmcFramerate.Create(vmcFramerate.GetMaxCount()));
                        slave.ValueString = currentFPSKey;
                    }
                    else
                    {
                        // With mixed current formats neither the resolution nor the rate map is
                        // rebuilt, and the child only shows a mixed state.
                        slave.MultipleValue = true;
                    }
                }
                else
                {
                    slave.AlwaysDisabled = true;
                    slave.Visible = false;
                }
            }

            // On the MaxFramerate path above, this map holds only the current resolution's
            // formats.
            if (SlaveExists(CID_BaseFramerate))
            {
                IDynControl slaveFormat = GetSlave(CID_BaseFramerate);
                slaveFormat.SetAttribute("valuemap", m_vmcBaseFramerate.Create(m_vmcBaseFramerate.GetMaxCount()));

                if (numFormat.MultipleValue)
                {
                    slaveFormat.MultipleValue = true;
                }
                else
                {
                    slaveFormat.ValueString = numFormat.Value.ToString();
                }
            }

            // Rotation, recommendation and mirror children exist only for newer firmware; on older
            // firmware they are left untouched.
            if (m_fwVersionBe630)
            {
                if (SlaveExists(CID_RotateImage))
                {
                    IDynControl slaveRotateImage = GetSlave(CID_RotateImage);
                    // Computed from the intersection over all lines, so an angle shows only if
                    // every line's current format allows it.
                    string rotationValueMap = GetRotataionsValueMap();
                    slaveRotateImage.SetAttribute("valuemap", rotationValueMap);
                    if (rotation.MultipleValue)
                    {
                        slaveRotateImage.MultipleValue = true;
                    }
                    else
                    {
                        slaveRotateImage.ValueString = rotation.Value.ToString();
                    }

                    // With one angle or none there is no choice, so the child is disabled and
                    // hidden.
                    if (ValueMapCreator.ParseValueMap(rotationValueMap).Count <= 1)
                    {
                        slaveRotateImage.AlwaysDisabled = true;
                        slaveRotateImage.Visible = false;
                    }
                    // For each line with both a sensor roll and a current rotation, a roll that
                    // differs from the rotation and is allowed there produces a recommendation
                    // such as Recommended 90 degree.
                    foreach (IDevice dev in m_devices)
                    {
                        ValueCollection valueCollection;
                        m_deviceValueCollection.GetAddValueCollection(dev, out valueCollection);
                        List<int> videoInputs = GetSelectedVideoInputs(dev);
                        foreach (int numDescriptor in videoInputs)
                        {
                            if (valueCollection.SensorOrientationCurRoll.ContainsKey(numDescriptor)
                                && valueCollection.SensorOrientationRotation.ContainsKey(numDescriptor))
                            {
                                List<uint> rotations = null;
                                List<int> singleCamera = new List<int>();
                                singleCamera.Add(numDescriptor);
                                GetRotationsValues(dev, singleCamera, ref rotations);

                                if (valueCollection.SensorOrientationCurRoll[numDescriptor] != valueCollection.SensorOrientationRotation[numDescriptor]
                                    && rotations != null && rotations.Contains(valueCollection.SensorOrientationCurRoll[numDescriptor]))
                                {
                                    rotationText.Value = String.Format(tr("Recommended {0} degree"), valueCollection.SensorOrientationCurRoll[numDescriptor]);
                                }
                            }
                        }
                    }

                    // The info text and its button show only if at least one line produced a
                    // recommendation; different recommendations show a generic text.
                    bool showRotationText = rotationText.ValueCount > 0;

                    if (!rotationText.MultipleValue)
                    {
                        GetSlave(CID_RotationInfo).ValueString = rotationText.Value;
                    }
                    else
                    {
                        GetSlave(CID_RotationInfo).ValueString = tr("Recommended values");
                    }
                    GetSlave(CID_RotationInfo).Visible = showRotationText;
                    GetSlave(CID_RotationButton).Visible = showRotationText;
                }
                // The mirror child is shown only when every line has a format allowing mirroring;
                // otherwise its whole row is hidden.
                if (!rotateImageEnable.MultipleValue && rotateImageEnable.Value)
                {
                    if (mirror.MultipleValue)
                    {
                        GetSlave(CID_MirrorImage).MultipleValue = true;
                    }
                    else
                    {
                        GetSlave(CID_MirrorImage).ValueString = mirror.Value.ToString().ToLower();
                    }
                }
                else
                {
                    SetControlRowVisible(GetSlave(CID_MirrorImage), false);
                }
            }

            // Hidden when any line's current format lacks stabilisation or the formats differ;
            // otherwise shows 1 or 0, or a mixed state.
            if (SlaveExists(CID_EIS))
            {
                IDynControl eisSlave = GetSlave(CID_EIS);
                if (eisAvailable.MultipleValue || !eisAvailable.Value)
                {
                    eisSlave.AlwaysDisabled = true;
                    eisSlave.Visible = false;
                }
                else
                {
                    if (eisEnable.MultipleValue)
                        eisSlave.MultipleValue = true;
                    else
                        eisSlave.ValueString = eisEnable.Value ? "1" : "0";
                }
            }

            // The output section applies only when every device reports video out; otherwise the
            // crop child is hidden and the output child is left as is.
            bool onlyVout = true;
            foreach (IDevice device in m_devices)
            {
                ConfDeviceCapabilities caps;
                if (!device.Capabilities.TryGetRcpp(out caps) || !caps.Vout)
                {
                    onlyVout = false;
                    break;
                }
            }

            IDynControl outputLineCropControl = GetSlave(CID_OutputLineCrop);

            if (onlyVout)
            {

                IDynControl analogOutputSlave = GetSlave(CID_AnalogOutput);

                Collections.ValueContainer.BoolValueContainer outputLineCropSupportedVC = new Collections.ValueContainer.BoolValueContainer();
                Collections.ValueContainer.BoolValueContainer outputLineCropVC = new Collections.ValueContainer.BoolValueContainer();

                OutputFormatCommandSetEn commandSetEn = GetOutputFormat();
                // Values are filled only for a uniform platform group; a Multiple selection labels
                // the child Output and disables it below.
                bool setValue = (commandSetEn != OutputFormatCommandSetEn.Multiple);

                if (setValue)
                {
                    // Item ID 0 of the standard options describes the output itself: the analog
                    // flag gives type 0, shown as Analog output, otherwise type 1, shown as HDMI
                    // output, and the crop flag marks crop support.
                    Collections.ValueContainer.Int32ValueContainer outputFormatRawVC = new Collections.ValueContainer.Int32ValueContainer();
                    foreach (IDevice device in m_devices)
                    {
                        RcpPlusValue tempValue = device.GetDeviceValue(0x0D1E);
                        if (tempValue != null)
                        {
                            ConfVideoOutStandardOptions voso = new ConfVideoOutStandardOptions(tempValue.GetByteArray(1));
                            foreach (ConfVideoOutStandardOptionsItem item in voso.Get())
                            {
                                if (item.ID == 0)
                                {
                                    outputFormatRawVC.Value = (item.Flags & OutStandardFlagAnalog) > 0 ? 0 : 1;
                                    outputLineCropSupportedVC.Value = (item.Flags & OutStandardFlagOutputLineCrop) > 0;
                                    break;
                                }
                            }

                        }
                        // The current crop state is taken from index 1 of the crop value, for each
                        // device.
                        RcpPlusValue tempValue2 = device.GetDeviceValue(OpOutputLineCrop);
                        if (tempValue2 != null)
                        {
                            outputLineCropVC.Value = tempValue2.GetByte(1) > 0;
                        }
                    }
                    if (outputFormatRawVC.MultipleValue)
                    {
                        setValue = false;
                        analogOutputSlave.SetAttribute("labelText", tr("multiple output type"));
                    }
                    else
                    {
                        analogOutputSlave.SetAttribute("labelText", (outputFormatRawVC.Value == 0) ? tr("Analog output") : tr("HDMI output"));
                    }
                }
                else
                {
                    analogOutputSlave.SetAttribute("labelText", tr("Output"));
                }

                // Crop is shown only when every device supports it; a mixed current state shows as
                // mixed.
                if (outputLineCropSupportedVC.MultipleValue || !outputLineCropSupportedVC.Value)
                {
                    outputLineCropControl.Visible = false;
                }
                else
                {
                    if (outputLineCropVC.MultipleValue)
                        GetSlave(CID_OutputLineCrop).MultipleValue = true;
                    else
                        GetSlave(CID_OutputLineCrop).ValueString = outputLineCropVC.Value ? "1" : "0";
                }


                // Returning here skips the value map and per-line values, leaving the output child
                // mixed and disabled.
                if (!setValue)
                {
                    analogOutputSlave.MultipleValue = true;
                    analogOutputSlave.AlwaysDisabled = true;
                    return;
                }

                analogOutputSlave.SetAttribute("valuemap", GetValueMap_VideoOutputFormat());
                foreach (IDevice device in m_devices)
                {
                    List<int> videoInputs = GetSelectedVideoInputs(device);

                    foreach (int numDescriptor in videoInputs)
                    {

                        // The line mode decides which value is shown for each line; a device
                        // without it adds nothing.
                        RcpPlusValue rcppVal = device.GetDeviceValue(OpVideoOutputLineMode);
                        if (rcppVal != null)
                        {
                            byte value = rcppVal.GetByte((UInt16)numDescriptor);
                            switch (commandSetEn)
                            {
                                case OutputFormatCommandSetEn.Rtos:

                                    // On Rtos devices 254 and 255 are shown directly; any other
                                    // mode shows the current output format, and a line without
                                    // that value is skipped by the continue.
                                    if (value == 254 || value == 255)
                                    {
                                        analogOutputSlave.AddValue("", value);
                                        break;
                                    }

                                    rcppVal = device.GetDeviceValue(OpVideoOutputFormatCur);
                                    if (rcppVal == null)
                                    {
                                        continue;
                                    }

                                    UInt16 outputFormatCur = rcppVal.GetUInt16((UInt16)numDescriptor);
                                    analogOutputSlave.AddValue("", outputFormatCur);

                                    break;

                                case OutputFormatCommandSetEn.CPP14:

                                    // On CPP14-group devices a line mode of 0 is shown as 1.
                                    if (value == 0)
                                    {
                                        value = 1;
                                    }
                                    analogOutputSlave.AddValue("", value);
                                    break;
                            }
                        }
                    }
                }
            }
            else
            {
                outputLineCropControl.Visible = false;
            }
        }

        /// <summary>
        /// Rtos is checked first, so an empty device list, where both counters equal zero, yields
        /// Rtos; three devices with two Rtos and one CPP14 give Multiple.
        /// </summary>
        private OutputFormatCommandSetEn GetOutputFormat()
        {
            if (m_rtosDevicesCount == m_devices.Count)
            {
                return OutputFormatCommandSetEn.Rtos;
            }
            if (m_cpp14DevicesCount == m_devices.Count)
            {
                return OutputFormatCommandSetEn.CPP14;
            }

            return OutputFormatCommandSetEn.Multiple;
        }

        /// <summary>
        /// Returns false for a missing value or an empty array; because retArr is passed by ref, it
        /// may already hold that null or empty array when false is returned.
        /// </summary>
        private bool GetBytes(RcpPlusValue rcppVal, int line, ref byte[] retArr)
        {
            if (rcppVal == null)
            {
                return false;
            }

            retArr = rcppVal.GetByteArray((ushort)line);
            if (retArr == null || retArr.Length == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the output choices: from the devices' standard options when all devices are Linux
        /// devices, from fixed lists when none are, and an empty string for a mixed selection.
        /// </summary>
        private string GetValueMap_VideoOutputFormat()
        {
            int numLinuxDevices = DeviceTypes.LinuxDeviceCount(m_devices);
            ArrayList aList = m_devices.ToArrayList();
            String value = "";
            if (numLinuxDevices == m_devices.Count())
            {
                //only IQeyes, CPP6 and CPP7 >= 6.5.1
                ValueMapCreator vmc = new ValueMapCreator();
                // ID 0 is skipped because OnValuesLoaded reads it as the output descriptor;
                // flagged items become Off, and fixed-size items become text such as 1920x1080
                // 60Hz, using integer division so 59940 shows as 59Hz.
                foreach (IDevice device in m_devices)
                {
                    RcpPlusValue rcppVal = device.GetDeviceValue(0x0d1e);
                    if (rcppVal != null)
                    {
                        ConfVideoOutStandardOptions voso = new ConfVideoOutStandardOptions(rcppVal.GetByteArray(1));
                        foreach (ConfVideoOutStandardOptionsItem item in voso.Get())
                        {
                            if (item.ID != 0)
                            {
                                if ((item.Flags & OutStandardFlagOff) > 0)
                                {
                                    vmc.Add(tr("Off"), item.ID.ToString());
                                }
                                else if ((item.Flags & OutStandardFlagCustomFormat) == 0
                                    && item.Width != 0 && item.Height != 0)
                                {
                                    string frequency = (item.MHz > 0) ? String.Format(" {0}Hz", item.MHz / 1000) : "";
                                    vmc.Add(String.Format("{0}x{1}{2}", item.Width, item.Height, frequency), item.ID.ToString());
                                }
                            }
                        }
                    }
                }
                value = vmc.Create(m_devices.Count());
            }
            else if (numLinuxDevices == 0)
            {
                //only RTOS
                if (RcppUtil.FwVersionBE(1888, aList))
                {
                    value = tr("254=Permanently inactive|255=Automatic mode");
                }
                else
                {
                    value = tr("255=Off");
                }

                // The fixed RTOS list is extended by the encoder's aspect ratio; 1:1 replaces the
                // whole list, and CPP6 devices lose the third letterbox or pillarbox option.
                switch (DynLayoutTools.GPV_aspectratio_conf_enc_cur_res(aList, null, null))
                {
                    case ("4:3"):
                        //4:3
                        value += tr("|1=4:3|2=16:9 pillarbox");
                        if (!RcppUtil.ContainsDevicePlatform(aList, "CPP6"))
                        {
                            value += tr("|3=16:9 letterbox");
                        }
                        break;
                    case ("16:9"):
                        //16:9
                        value += tr("|1=4:3 letterbox");
                        if (!RcppUtil.ContainsDevicePlatform(aList, "CPP6"))
                        {
                            value += tr("|3=4:3 pillarbox");
                        }
                        value += tr("|2=16:9");
                        break;
                    case ("1:1"):
                        //1:1 e.g. IQeye Sentry
                        value = tr("1=On|255=Off");
                        break;
                }
            }

            return value;
        }

        /// <summary>
        /// Builds a label from frame rate, aspect ratio, resolution text and HDR or AISP flags; a
        /// variable rate takes precedence over AISP, and AISP over HDR.
        /// </summary>
        private string GetVideoInputFormatLabel(ConfVideoInputFormatExVerboseItem format, bool showResolution, bool showHdr, bool showAisp)
        {
            // Rounds to one decimal: 29970 gives round(299.7) = 300, so 30; 12500 gives 12.5.
            double fps = Math.Round(format.FramerateInMHz / 100.0) / 10;
            double minFps = Math.Round(format.MinFramerateInMHz / 100.0) / 10;
            string ar = "";
            // PAL and NTSC sizes are forced to 4:3; other sizes compare the width to height ratio
            // at one decimal, so 1920x1080 gives 1.8 and matches 16:9, while 1280x1024 gives 1.2
            // and matches 5:4.
            if ((format.Width == 704 && format.Height == 576) || (format.Width == 704 && format.Height == 480))
            {
                // PAL and NTSC ar
                ar = "4:3";
            }
            else if (ToPrecision((double)format.Width / (double)format.Height, 1) == ToPrecision(16.0 / 9.0, 1))
            {
                ar = "16:9";
            }
            else if (ToPrecision((double)format.Width / (double)format.Height, 1) == ToPrecision(4.0 / 3.0, 1))
            {
                ar = "4:3";
            }
            else if (ToPrecision((double)format.Width / (double)format.Height, 1) == ToPrecision(5.0 / 4.0, 1))
            {
                ar = "5:4";
            }
            else if (ToPrecision((double)format.Width / (double)format.Height, 1) == ToPrecision(1, 1))
            {
                ar = "1:1";
            }
            // this rounds up the size to the next decimalpoint - due to RTOS displaying 1.9 MP for 1280x720
            double mp = Math.Round(format.Width * format.Height / 100000.0) / 10;
            // this fixes the issue of 720p not going past 1 MP since we round up to 1 decimalpoint and ignore 920000 - 1000000
            if (format.Width == 1280 && format.Height == 720)
            {
                mp = 1.0;
            }

            // Known sizes get names; other sizes of at least 1.0 MP show megapixels, for example
            // 2592x1944 gives 5 MP, and smaller sizes show width x height.
            String highResolutionLabelKey = "%x x %y";
            String megaPixelKey = "%mp MP";
            String highResolutionLabel = highResolutionLabelKey.Replace("%x", String.Format("{0}", format.Width)).Replace("%y", String.Format("{0}", format.Height));

            if (format.Width == 1280 && format.Height == 720)
                highResolutionLabel = "HD 720p";
            else if (format.Width == 1920 && format.Height == 1080)
                highResolutionLabel = "HD 1080p";
            else if ((format.Width == 4096 || format.Width == 3840) && format.Height == 2160)
                highResolutionLabel = "4K UHD";
            else if (mp >= 1.0)
                highResolutionLabel = megaPixelKey.Replace("%mp", String.Format("{0}", mp));

            String normalLabelText = "%fps fps - %reso %ar";
            String normalLabelNoResolution = "%fps fps";
            String normalLabelVariableFramerate = "%minfps fps - %maxfps fps - %reso %ar";
            String normalLabelAisp = "%fps fps AISP (" + tr("HDR X - Motion Optimized") + ")";
            String hdrLabelText = "%fps fps - %reso %ar - %hdr";
            String hdrLabelNoResolution = "%fps fps - %hdr";
            // Without resolution the label is only the rate, such as 25 fps; with it, for example
            // 25 fps - HD 1080p 16:9.
            String labelKeyToUse = showResolution ? normalLabelText : normalLabelNoResolution;

            // A nonzero minimum rate that differs from the maximum gives a range label such as 7.5
            // fps - 30 fps - HD 720p 16:9.
            if (format.MinFramerateInMHz != format.FramerateInMHz && format.MinFramerateInMHz > 0)
            {
                labelKeyToUse = normalLabelVariableFramerate;
            }
            else if (format.Aisp & showAisp)
            {
                labelKeyToUse = normalLabelAisp;
            }
            else if ((format.NrOfHDRExposure > 0 || format.HDRXMode) && showHdr)
            {
                labelKeyToUse = showResolution ? hdrLabelText : hdrLabelNoResolution;
                labelKeyToUse = labelKeyToUse.Replace("%hdr", format.HDRXMode ? tr("HDR X") : tr("HDR"));
            }

            labelKeyToUse = labelKeyToUse.Replace("%minfps", minFps.ToString())
                .Replace("%maxfps", fps.ToString())
                .Replace("%fps", fps.ToString())
                .Replace("%x", format.Width.ToString())
                .Replace("%y", format.Height.ToString())
                .Replace("%ar", ar)
                .Replace("%mp", mp.ToString()).Replace("%reso", highResolutionLabel);

            // Motion optimized formats get a suffix, except AISP formats whose label already names
            // it.
            if(!format.Aisp && format.MotionOptimized)
            {
                labelKeyToUse += " - " + tr("Motion Optimized");
            }

            return labelKeyToUse;
        }

        /// <summary>
        /// Older label form, always showing megapixels, for example 30 fps - 2.1 MP 16:9 for
        /// 1920x1080 at 30000.
        /// </summary>
        private string GetVideoInputFormatLabelLegacy(ConfVideoInputFormatExVerboseItem format, bool showHdr)
        {
            string fpsMPAR = "";

            double fps = Math.Round(format.FramerateInMHz / 100.0) / 10;
            string ar = "";
            if ((format.Width == 704 && format.Height == 576) || (format.Width == 704 && format.Height == 480))
            {
                // PAL and NTSC ar
                ar = "4:3";
            }
            else if (ToPrecision((double)format.Width / (double)format.Height, 1) == ToPrecision(16.0 / 9.0, 1))
            {
                ar = "16:9";
            }
            else if (ToPrecision((double)format.Width / (double)format.Height, 1) == ToPrecision(4.0 / 3.0, 1))
            {
                ar = "4:3";
            }
            else if (ToPrecision((double)format.Width / (double)format.Height, 1) == ToPrecision(5.0 / 4.0, 1))
            {
                ar = "5:4";
            }
            else if (ToPrecision((double)format.Width / (double)format.Height, 1) == ToPrecision(1, 1))
            {
                ar = "1:1";
            }
            // this rounds up the size to the next decimalpoint - due to RTOS displaying 1.9 MP for 1280x720
            double mp = Math.Round(format.Width * format.Height / 100000.0) / 10;
            // this fixes the issue of 720p not going past 1 MP since we round up to 1 decimalpoint and ignore 920000 - 1000000
            if (format.Width == 1280 && format.Height == 720)
            {
                mp = 1.0;
            }

            string hdr = "";
            if ((format.NrOfHDRExposure > 0 || format.HDRXMode) && showHdr)
            {
                hdr = format.HDRXMode ? tr("HDR X") : tr("HDR");
            }

            String normalLabelText = "%fps fps - %mp MP %ar";
            String hdrLabelText = "%fps fps - %mp MP %ar - %hdr";

            fpsMPAR = normalLabelText
                .Replace("%fps", fps.ToString())
                .Replace("%mp", mp.ToString()).Replace("%ar", ar);
            // The HDR form is used only when HDR display is requested and the format has exposures
            // or HDR X.
            if (showHdr && !String.IsNullOrEmpty(hdr))
            {
                fpsMPAR = hdrLabelText.Replace("%fps", fps.ToString())
                .Replace("%mp", mp.ToString())
                .Replace("%ar", ar).Replace("%hdr", hdr);
            }
            return fpsMPAR;
        }

        /// <summary>
        /// Rounds to the given number of decimals, for example 1.7777 with precision 1 becomes 1.8.
        /// </summary>
        private static double ToPrecision(double value, int precision)
        {
            double scale = Math.Pow(10, precision);
            return Math.Round(value * scale) / scale;
        }

        /// <summary>
        /// Sets AlwaysDisabled on every registered child, so true disables and false re-enables all
        /// of them.
        /// </summary>
        private void LockControls(bool _lock)
        {
            foreach (KeyValuePair<string, IDynControl> pair in m_registeredControlsByKey)
            {
                pair.Value.AlwaysDisabled = _lock;
            }
        }

        /// <summary>
        /// One-shot: stops itself and, unless frozen, starts the one-second online check.
        /// </summary>
        private void m_reloadTimer_Tick(object sender, EventArgs e)
        {
            m_reloadTimer.Stop();

            if (m_freeze)
                return;
            m_checkOnlineTimer.Start();
        }

        int m_pingSuccessfull;
        Timer m_checkOnlineTimer;

        /// <summary>
        /// Zeroes the success count and pings every device with a one-second timeout; each reply
        /// arrives in OnPingResponseResponse.
        /// </summary>
        private void OnCheckOnlineTimer_Tick(object sender, EventArgs e)
        {
            m_checkOnlineTimer.Stop();
            if (State == ControlState.Freeze)
                return;
            m_pingSuccessfull = 0;
            foreach (IDevice dev in m_devices)
            {
                dev.Ping(PingProtocolEn.Default, new ValueOptions(OnPingResponseResponse) { ReadTimeout = 1000 });
            }
        }

        /// <summary>
        /// Handles one ping reply on the UI thread via Info.Sync; a true reply counts toward the
        /// total, and when the count reaches the number of devices all devices are reloaded.
        /// </summary>
        private void OnPingResponseResponse(String id, Object value, ValueOptions vo)
        {
            if (State == ControlState.Freeze)
                return;
            Action action = () =>
            {
                if (State == ControlState.Freeze)
                    return;
                if (value != null && value.GetType() == typeof(bool))
                {
                    if (GuardedConvert.ToBoolean(value))
                    {
                        m_pingSuccessfull++;
                        if (m_pingSuccessfull == m_devices.Count())
                            DeviceTools.ReloadAll(false, true);
                    }
                    else
                    {
                        // A false reply pings the same device again, so a rebooting device is
                        // polled until it answers; a reply that is not a bool ends polling for
                        // that device.
                        if (vo.Device != null)
                            vo.Device.Ping(PingProtocolEn.Default, new ValueOptions(OnPingResponseResponse) { ReadTimeout = 1000 });
                    }
                }
            };
            if (Info.Sync.InvokeRequired)
            {
                Info.Sync.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }
        #endregion
        #endregion
    }
}
