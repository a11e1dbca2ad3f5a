/*
 * Edits a camera's location, mount orientation and height above a surrounding plane for one or
 * more devices at once, through child controls looked up by key (Type, Location, LocationX/Y/Z,
 * MountPosition, MountPositionPan/Tilt/Roll, CameraHeight). Loading runs in two read stages:
 * LoadValues asks each device for capability values, ValueForwarderDoneRead waits for every reply,
 * LoadValuesS1 then requests only the settings the merged capabilities allow, and the last reply
 * of that stage triggers InitGUI to fill the controls. Parsed per-device settings are kept in
 * dictionaries and merged into value containers whose MultipleValue flags are checked before a
 * merged value is used. OnValueChanged keeps coordinate defaults and visibility in step with
 * edits, and SaveValues builds one item per setting group and writes it to each device, filling
 * blanks from that device's stored values.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Britetec.RcpPlus;
    using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
    using Britetec.VidosLite.ConfigManager.Resources.Devices;
    using Britetec.VidosLite.ConfigManager.RcppTools;
    using Britetec.VidosLite.ConfigManager.Utility;

    /// <summary>
    /// Coordinates the child controls as a group; the nested classes hold the merged values that
    /// InitGUI shows and SaveValues reads back.
    /// </summary>
    public class DynCameraLocation : DynControlManager<object>
    {
        /// <summary>
        /// Capability flags parsed from each device's value 3040 and merged by
        /// SetForwarderValuesS1; they decide which settings stage 1 reads and which Location and
        /// MountPosition choices InitGUI offers.
        /// </summary>
        public class ConfCameraPositionOptionsVC
        {
            public BoolValueContainer LocalCartesianCoordinateSystem = new BoolValueContainer();

            public BoolValueContainer Wgs1984CoordinateSystem = new BoolValueContainer();

            /// <summary>
            /// Stored as a byte and cast to OrientationCalibrationEn where used; the value 2 alone
            /// leaves "0=Not set" out of the Location choices and marks the full-support case in
            /// InitGUI.
            /// </summary>
            public ByteValueContainer OrientationCalibration = new ByteValueContainer();

            public void Reset()
            {
                LocalCartesianCoordinateSystem.Reset();
                Wgs1984CoordinateSystem.Reset();
                OrientationCalibration.Reset();
            }
        }

        /// <summary>
        /// Merged stored camera position. For the WGS 84 tag, X holds the latitude and Y the
        /// longitude, matching the LocationX and LocationY controls.
        /// </summary>
        public class ConfCameraPositionVC
        {
            /// <summary>
            /// Byte of the tag of the position item read last; SetLocationCoordinates compares it
            /// with the Location selection to decide whether stored coordinates or zeros are shown.
            /// </summary>
            public ByteValueContainer Tag = new ByteValueContainer();

            public StringValueContainer X = new StringValueContainer();

            public StringValueContainer Y = new StringValueContainer();

            public StringValueContainer Z = new StringValueContainer();

            public void Reset()
            {
                Tag.Reset();
                X.Reset();
                Y.Reset();
                Z.Reset();
            }
        }

        /// <summary>
        /// Merged stored orientation; InitGUI derives the preset mount position from Tilt and Roll,
        /// and SetMountPositionCoordinates restores them for the custom position.
        /// </summary>
        public class ConfCameraOrientationVC
        {
            public ByteValueContainer Tag = new ByteValueContainer();

            public StringValueContainer Pan = new StringValueContainer();

            public StringValueContainer Tilt = new StringValueContainer();

            public StringValueContainer Roll = new StringValueContainer();

            public void Reset()
            {
                Tag.Reset();
                Pan.Reset();
                Tilt.Reset();
                Roll.Reset();
            }
        }

        /// <summary>
        /// Merged stored surrounding plane; Elevation feeds the CameraHeight control.
        /// </summary>
        public class ConfCameraSurroundingVC
        {
            public ByteValueContainer Tag = new ByteValueContainer();

            public StringValueContainer Elevation = new StringValueContainer();

            public void Reset()
            {
                Tag.Reset();
                Elevation.Reset();
            }
        }

        /// <summary>
        /// Snapshot of the target devices taken by LoadValues; both load stages and SaveValues walk
        /// this list rather than the live targets.
        /// </summary>
        private List<IDevice> m_devices = new List<IDevice>();

        /// <summary>
        /// Load stage: -1 idle, 0 while capability values are read, 1 while settings are read;
        /// ValueForwarderDoneRead uses it to choose the next step.
        /// </summary>
        private int m_loadStage = -1;

        /// <summary>
        /// Shared class description, built on first use by GetClassInfo.
        /// </summary>
        private static ClassInfo m_classInfo;

        /// <summary>
        /// Set when any read reply reports a receive error; it stops the load from advancing and is
        /// cleared only by Reset.
        /// </summary>
        private bool m_valueForwaderError;

        /// <summary>
        /// Whether the Type selector is in use. When true, Type gates the visibility of both groups
        /// and SaveValues overrides saved values by the Type selection; when false, those Type
        /// checks are skipped.
        /// </summary>
        private bool m_typeControlEnabled;

        /// <summary>
        /// Whether the Location group may be shown; InitGUI sets it from the orientation
        /// calibration and the coordinate-system capabilities.
        /// </summary>
        private bool m_locationControlEnabled;

        /// <summary>
        /// Whether the mount position group may be shown; InitGUI clears it when calibration
        /// differs between devices or is No or PanOnly.
        /// </summary>
        private bool m_mountPositionControlEnabled;

        /// <summary>
        /// Per-angle edit flags for the custom mount position: index 0 pan, 1 tilt, 2 roll, set
        /// from the orientation calibration in InitGUI.
        /// </summary>
        private bool[] m_mpPTZEnabled = new bool[3];

        /// <summary>
        /// Value of the Type, Location and MountPosition selections meaning nothing is configured.
        /// </summary>
        private const int NOT_SET = 0;

        private const int GEOLOCATION = 2;

        /// <summary>
        /// Parsed capability values per device, filled in stage 1; Dictionary.Add throws on a
        /// device already present, so Reset must empty it before each load.
        /// </summary>
        private Dictionary<IDevice, ConfCameraPositionOptions> m_confCameraPositionOptions = new Dictionary<IDevice, ConfCameraPositionOptions>();

        /// <summary>
        /// Parsed stored positions per device; SaveValues takes blank fields from the matching
        /// entry when writing to that device.
        /// </summary>
        private Dictionary<IDevice, ConfCameraPosition> m_confCameraPosition = new Dictionary<IDevice, ConfCameraPosition>();

        private ConfCameraPositionOptionsVC m_ConfCameraPositionOptionsVC = new ConfCameraPositionOptionsVC();

        private ConfCameraPositionVC m_confCameraPositionVC = new ConfCameraPositionVC();

        /// <summary>
        /// Parsed stored orientations per device, used by SaveValues like the positions to fill
        /// blank pan, tilt and roll.
        /// </summary>
        private Dictionary<IDevice, ConfCameraOrientation> m_confCameraOrientation = new Dictionary<IDevice, ConfCameraOrientation>();

        private ConfCameraOrientationVC m_confCameraOrientationVC = new ConfCameraOrientationVC();

        /// <summary>
        /// First byte of each device's value 3042; when agreed and nonzero, the surrounding setting
        /// is read in stage 1, CameraHeight is shown and surrounding items are written.
        /// </summary>
        private ByteValueContainer m_bvcSupportPlaneAsSurroundingModel = new ByteValueContainer();

        private Dictionary<IDevice, ConfCameraSurrounding> m_confCameraSurrounding = new Dictionary<IDevice, ConfCameraSurrounding>();

        private ConfCameraSurroundingVC m_confCameraSurroundingVC = new ConfCameraSurroundingVC();

        /// <summary>
        /// Location and MountPosition edits refresh their dependent fields and visibility; a Type
        /// edit refreshes both groups, since Type gates each of them. Every branch ends with
        /// SetValueChanged.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            base.OnValueChanged(iDynControl);
            switch (GetKey(iDynControl))
            {
                default:
                    SetValueChanged();
                    break;
                case "Location":
                    SetLocationCoordinates();
                    EnableLocationControls();
                    SetValueChanged();
                    break;
                case "MountPosition":
                    SetMountPositionCoordinates();
                    EnableMountPositionControls();
                    SetValueChanged();
                    break;
                case "Type":
                    {
                        // The cast assumes Location is a DynComboBox; an empty value resets its
                        // selection to none before the coordinates are refreshed. MountPosition is
                        // treated the same way below.
                        IDynControl locationControl = GetSlave("Location");
                        if (locationControl != null && locationControl.ValueString.Length == 0)
                        {
                            ((DynComboBox)locationControl).SetSelectedItem(null);
                        }
                        SetLocationCoordinates();
                        IDynControl mountPositionControl = GetSlave("MountPosition");
                        if (mountPositionControl != null && mountPositionControl.ValueString.Length == 0)
                        {
                            ((DynComboBox)mountPositionControl).SetSelectedItem(null);
                        }
                        SetMountPositionCoordinates();
                        EnableLocationControls();
                        EnableMountPositionControls();
                        SetValueChanged();
                        break;
                    }
            }
        }

        /// <summary>
        /// The manager has no visual control of its own, so m_control gets a plain object.
        /// </summary>
        public DynCameraLocation()
        {
            m_control = new object();
        }

        public override ClassInfo ClassInfo => GetClassInfo();

        /// <summary>
        /// Factory stored in ClassInfo for both desktop and web creation; the attributes are not
        /// read.
        /// </summary>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new DynCameraLocation();
        }

        public static IDynControl CreateDynControlParams()
        {
            return new DynCameraLocation();
        }

        /// <summary>
        /// Builds the class description on the first call and returns the same instance afterwards,
        /// with the name "cameralocation" and the CoverGroupOnError property.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("cameralocation");
                m_classInfo.SetProperties(DCProperties.CoverGroupOnError);
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;
        }

        /// <summary>
        /// Starts stage 0. Reset empties all per-device data first, so a reload never mixes in old
        /// values. With no targets nothing is requested and m_loadStage stays -1.
        /// </summary>
        public override void LoadValues()
        {
            Reset();
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null || Info.IDynParentControl.IResourceView.Targets.Devices.Count() == 0)
            {
                return;
            }
            m_loadStage = 0;
            m_devices.Clear();
            IEnumerable<IDevice> devices = Info.IDynParentControl.IResourceView.Targets.Devices;
            if (devices == null)
            {
                return;
            }
            List<ForwarderValue> forwarderValues;
            foreach (IDevice selectedDevice in devices)
            {
                m_devices.Add(selectedDevice);
            }

            // Stage 0 requests the same two capability values from every device; each task calls
            // ValueForwarderDoneRead when it finishes.
            BeginLoad(1);
            forwarderValues = new List<ForwarderValue>
            {
                new ForwarderValue((OpCode)199232560u, 0, 1u, 5000, 0),
                new ForwarderValue((OpCode)199363632u, 0, 1u, 5000, 0)
            };
            foreach (IDevice device in m_devices)
            {
                new ValueForwarderLoadTask(this, device, forwarderValues, ValueForwarderDoneRead);
            }
            EndLoad();
        }

        /// <summary>
        /// Stage 1: the value list is computed once from the merged capabilities and sent to every
        /// device, so a setting is read from all devices or from none.
        /// </summary>
        private void LoadValuesS1()
        {
            BeginLoad(1);
            m_loadStage = 1;
            List<ForwarderValue> list = SetForwarderValuesS1();
            foreach (IDevice device in m_devices)
            {
                new ValueForwarderLoadTask(this, device, list, ValueForwarderDoneRead);
            }
            EndLoad();
        }

        /// <summary>
        /// Turns the controls into up to three items (position, orientation, surrounding), each
        /// built only when its main control holds a single value, then writes each item to every
        /// device, topping up blank fields from that device's stored values.
        /// </summary>
        public override void SaveValues()
        {
            BeginSave();
            // A missing Type control or one showing multiple values leaves type at NOT_SET.
            int type = NOT_SET;
            IDynControl typeControl = GetSlave("Type");
            if (typeControl != null && !typeControl.MultipleValue)
            {
                type = GuardedConvert.ToInt32(typeControl.ValueString);
            }
            ConfCameraPositionItem cameraPositionItem = null;
            IDynControl locationControl = GetSlave("Location");
            IDynControl locationXControl = GetSlave("LocationX");
            IDynControl locationYControl = GetSlave("LocationY");
            IDynControl locationZControl = GetSlave("LocationZ");
            if (locationControl != null && !locationControl.MultipleValue)
            {
                cameraPositionItem = new ConfCameraPositionItem();
                // With Type in use and not 2, the position is saved as Not set whatever Location
                // shows; for example Type 1 with Location 1 still saves tag No. A value matching
                // no case leaves Tag as the item was constructed.
                int location = ((m_typeControlEnabled && type != 2) ? NOT_SET : GuardedConvert.ToInt32(locationControl.ValueString));
                switch ((ConfCameraPositionTagEn)(byte)location)
                {
                    case ConfCameraPositionTagEn.Local:
                        cameraPositionItem.Tag = ConfCameraPositionTagEn.LocalString;
                        if (locationXControl != null && !locationXControl.MultipleValue)
                        {
                            // Local coordinates are clamped to ±32767 and cut to 5 decimals, so
                            // "40000" is saved as "32767".
                            cameraPositionItem.XString = FixRangeFloat(locationXControl.ValueString, -32767, 32767, 5);
                        }
                        if (locationYControl != null && !locationYControl.MultipleValue)
                        {
                            cameraPositionItem.YString = FixRangeFloat(locationYControl.ValueString, -32767, 32767, 5);
                        }
                        if (locationZControl != null && !locationZControl.MultipleValue)
                        {
                            cameraPositionItem.ZString = FixRangeFloat(locationZControl.ValueString, -32767, 32767, 5);
                        }
                        break;
                    case ConfCameraPositionTagEn.Wgs1984:
                        cameraPositionItem.Tag = ConfCameraPositionTagEn.Wgs1984String;
                        if (locationXControl != null && !locationXControl.MultipleValue)
                        {
                            // Latitude and longitude are wrapped into [0, 360) with 12 decimals;
                            // the height uses the same clamp as local coordinates.
                            cameraPositionItem.LatitudeString = FixDegreeFloat(locationXControl.ValueString, 12);
                        }
                        if (locationYControl != null && !locationYControl.MultipleValue)
                        {
                            cameraPositionItem.LongitudeString = FixDegreeFloat(locationYControl.ValueString, 12);
                        }
                        if (locationZControl != null && !locationZControl.MultipleValue)
                        {
                            cameraPositionItem.HeightString = FixRangeFloat(locationZControl.ValueString, -32767, 32767, 5);
                        }
                        break;
                    case ConfCameraPositionTagEn.No:
                        cameraPositionItem.Tag = ConfCameraPositionTagEn.No;
                        break;
                }
            }
            ConfCameraOrientationItem cameraOrientationItem = null;
            IDynControl mountPositionControl = GetSlave("MountPosition");
            IDynControl mountPanControl = GetSlave("MountPositionPan");
            IDynControl mountTiltControl = GetSlave("MountPositionTilt");
            IDynControl mountRollControl = GetSlave("MountPositionRoll");
            if (mountPositionControl != null && !mountPositionControl.MultipleValue)
            {
                cameraOrientationItem = new ConfCameraOrientationItem();
                // mountPosition stays NOT_SET when Type is in use and set to 0; otherwise
                // MountPosition decides, and an empty MountPosition falls back to the Location
                // value.
                int mountPosition = NOT_SET;
                if (!m_typeControlEnabled || type != NOT_SET)
                {
                    if (mountPositionControl.ValueString.Length > 0)
                    {
                        mountPosition = GuardedConvert.ToInt32(mountPositionControl.ValueString);
                    }
                    else if (!locationControl.MultipleValue && locationControl.ValueString.Length > 0)
                    {
                        mountPosition = GuardedConvert.ToInt32(locationControl.ValueString);
                    }
                }
                // Values 1 to 4 take their tag from the merged orientation calibration; a
                // calibration other than PanOnly or FullSupport, or a mount value outside 0 to 4,
                // leaves Tag as constructed.
                switch (mountPosition)
                {
                    case NOT_SET:
                        cameraOrientationItem.Tag = OrientationCalibrationTagEn.No;
                        break;
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                        switch ((OrientationCalibrationEn)m_ConfCameraPositionOptionsVC.OrientationCalibration.Value)
                        {
                            case OrientationCalibrationEn.PanOnly:
                                cameraOrientationItem.Tag = OrientationCalibrationTagEn.PanOnlyString;
                                break;
                            case OrientationCalibrationEn.FullSupport:
                                cameraOrientationItem.Tag = OrientationCalibrationTagEn.FullSupportString;
                                break;
                        }
                        break;
                }
                if (mountPanControl != null && !mountPanControl.MultipleValue)
                {
                    // Pan is saved as "0" whenever Type is in use and not 2; otherwise it is
                    // wrapped into [0, 360) with 6 decimals, so "-30" becomes "330".
                    cameraOrientationItem.PanString = ((m_typeControlEnabled && type != 2) ? "0" : FixDegreeFloat(mountPanControl.ValueString, 6));
                }
                // Tilt and roll are filled only for full support; with pan-only calibration they
                // keep their constructed values.
                if (cameraOrientationItem.Tag == OrientationCalibrationTagEn.FullSupportString)
                {
                    if (mountTiltControl != null && !mountTiltControl.MultipleValue)
                    {
                        cameraOrientationItem.TiltString = FixDegreeFloat(mountTiltControl.ValueString, 6);
                    }
                    if (mountRollControl != null && !mountRollControl.MultipleValue)
                    {
                        cameraOrientationItem.RollString = FixDegreeFloat(mountRollControl.ValueString, 6);
                    }
                }
            }
            ConfCameraSurroundingItem cameraSurroundingItem = null;
            IDynControl cameraHeightControl = GetSlave("CameraHeight");
            // The surrounding item exists whenever CameraHeight holds one value, but its tag and
            // elevation are set only when Type is in use and not 0.
            if (cameraHeightControl != null && !cameraHeightControl.MultipleValue)
            {
                cameraSurroundingItem = new ConfCameraSurroundingItem();
                if (m_typeControlEnabled && type != NOT_SET)
                {
                    cameraSurroundingItem.Tag = ConfCameraSurroundingTagEn.ParallelString;
                    cameraSurroundingItem.ElevationString = FixRangeFloat(cameraHeightControl.ValueString, -32767, 32767, 5);
                }
            }
            string editedX = cameraPositionItem?.XString;
            string editedY = cameraPositionItem?.YString;
            string editedZ = cameraPositionItem?.ZString;
            string editedLatitude = cameraPositionItem?.LatitudeString;
            string editedLongitude = cameraPositionItem?.LongitudeString;
            string editedHeight = cameraPositionItem?.HeightString;
            string editedPan = cameraOrientationItem?.PanString;
            string editedTilt = cameraOrientationItem?.TiltString;
            string editedRoll = cameraOrientationItem?.RollString;
            // The same items are reused for every device. Position and orientation fields are set
            // back to the edited values for each device, so a field filled from one device's
            // stored value is not written to the next.
            foreach (IDevice device in m_devices)
            {
                if (cameraPositionItem != null)
                {
                    if (cameraPositionItem.Tag == ConfCameraPositionTagEn.LocalString)
                    {
                        cameraPositionItem.XString = editedX;
                        cameraPositionItem.YString = editedY;
                        cameraPositionItem.ZString = editedZ;
                    }
                    else if (cameraPositionItem.Tag == ConfCameraPositionTagEn.Wgs1984String)
                    {
                        cameraPositionItem.LatitudeString = editedLatitude;
                        cameraPositionItem.LongitudeString = editedLongitude;
                        cameraPositionItem.HeightString = editedHeight;
                    }
                    ConfCameraPosition devicePosition = null;
                    // Only a device with a parsed stored position, and a stored item with the same
                    // tag, can supply missing fields; otherwise blank fields are written as they
                    // are.
                    if (m_confCameraPosition.TryGetValue(device, out devicePosition))
                    {
                        ConfCameraPositionItem devicePositionItem = devicePosition.GetItem(cameraPositionItem.Tag);
                        if (devicePositionItem != null)
                        {
                            switch (cameraPositionItem.Tag)
                            {
                                case ConfCameraPositionTagEn.LocalString:
                                    if (cameraPositionItem.XString.Length == 0)
                                    {
                                        cameraPositionItem.XString = devicePositionItem.XString;
                                    }
                                    if (cameraPositionItem.YString.Length == 0)
                                    {
                                        cameraPositionItem.YString = devicePositionItem.YString;
                                    }
                                    if (cameraPositionItem.ZString.Length == 0)
                                    {
                                        cameraPositionItem.ZString = devicePositionItem.ZString;
                                    }
                                    break;
                                case ConfCameraPositionTagEn.Wgs1984String:
                                    if (cameraPositionItem.LongitudeString.Length == 0)
                                    {
                                        cameraPositionItem.LongitudeString = devicePositionItem.LongitudeString;
                                    }
                                    if (cameraPositionItem.LatitudeString.Length == 0)
                                    {
                                        cameraPositionItem.LatitudeString = devicePositionItem.LatitudeString;
                                    }
                                    if (cameraPositionItem.HeightString.Length == 0)
                                    {
                                        cameraPositionItem.HeightString = devicePositionItem.HeightString;
                                    }
                                    break;
                            }
                        }
                    }
                    // Each write increments m_requestCount, counting the writes issued for this
                    // save.
                    m_requestCount++;
                    device.WriteDeviceValue((OpCode)199167025u, 1, cameraPositionItem.GetByteArray(), GetValueOptions(null));
                }
                if (cameraOrientationItem != null)
                {
                    cameraOrientationItem.PanString = editedPan;
                    cameraOrientationItem.TiltString = editedTilt;
                    cameraOrientationItem.RollString = editedRoll;
                    ConfCameraOrientation deviceOrientation = null;
                    // Pan is topped up from any stored item with the same tag; tilt and roll only
                    // when the tag is full support.
                    if (m_confCameraOrientation.TryGetValue(device, out deviceOrientation))
                    {
                        ConfCameraOrientationItem deviceOrientationItem = deviceOrientation.GetItem(cameraOrientationItem.Tag);
                        if (deviceOrientationItem != null)
                        {
                            if (cameraOrientationItem.PanString.Length == 0)
                            {
                                cameraOrientationItem.PanString = deviceOrientationItem.PanString;
                            }
                            if (cameraOrientationItem.Tag == OrientationCalibrationTagEn.FullSupportString)
                            {
                                if (cameraOrientationItem.TiltString.Length == 0)
                                {
                                    cameraOrientationItem.TiltString = deviceOrientationItem.TiltString;
                                }
                                if (cameraOrientationItem.RollString.Length == 0)
                                {
                                    cameraOrientationItem.RollString = deviceOrientationItem.RollString;
                                }
                            }
                        }
                    }
                    m_requestCount++;
                    device.WriteDeviceValue((OpCode)199560241u, 1, cameraOrientationItem.GetByteArray(), GetValueOptions(null));
                }
                // The surrounding item is written only when the support-plane value is agreed and
                // nonzero.
                if (!m_bvcSupportPlaneAsSurroundingModel.MultipleValue && m_bvcSupportPlaneAsSurroundingModel.Value > 0 && cameraSurroundingItem != null)
                {
                    ConfCameraSurrounding deviceSurrounding = null;
                    if (m_confCameraSurrounding.TryGetValue(device, out deviceSurrounding))
                    {
                        ConfCameraSurroundingItem deviceSurroundingItem = deviceSurrounding.GetItem(cameraSurroundingItem.Tag);
                        if (deviceSurroundingItem != null && cameraSurroundingItem.ElevationString.Length == 0)
                        {
                            // With Type in use and not 2, a blank elevation stays empty instead of
                            // taking the device's stored value.
                            cameraSurroundingItem.ElevationString = ((m_typeControlEnabled && type != 2) ? "" : deviceSurroundingItem.ElevationString);
                        }
                    }
                    m_requestCount++;
                    device.WriteDeviceValue((OpCode)199298097u, 1, cameraSurroundingItem.GetByteArray(), GetValueOptions(null));
                }
            }
            EndSave();
        }

        /// <summary>
        /// Parses each device's capability values, merges them, and then builds the stage 1 request
        /// list. A setting is requested only when its capability is a single agreed value and
        /// enabled: position when either coordinate system is supported, orientation when
        /// calibration is nonzero, surrounding when the support-plane byte is nonzero.
        /// </summary>
        private List<ForwarderValue> SetForwarderValuesS1()
        {
            List<ForwarderValue> list = new List<ForwarderValue>();
            RcpPlusValue rcpPlusValue = null;
            foreach (IDevice device in m_devices)
            {
                rcpPlusValue = device.GetDeviceValue(3040);
                if (rcpPlusValue != null)
                {
                    ConfCameraPositionOptions confCameraPositionOptions = new ConfCameraPositionOptions(rcpPlusValue.GetByteArray(0));
                    m_confCameraPositionOptions.Add(device, confCameraPositionOptions);
                    m_ConfCameraPositionOptionsVC.LocalCartesianCoordinateSystem.Value = confCameraPositionOptions.LocalCartesianCoordinateSystem;
                    m_ConfCameraPositionOptionsVC.Wgs1984CoordinateSystem.Value = confCameraPositionOptions.Wgs1984CoordinateSystem;
                    m_ConfCameraPositionOptionsVC.OrientationCalibration.Value = (byte)confCameraPositionOptions.OrientationCalibration;
                }
                rcpPlusValue = device.GetDeviceValue(3042);
                if (rcpPlusValue != null)
                {
                    byte[] byteArray = rcpPlusValue.GetByteArray(0);
                    // A missing or empty array leaves the support-plane container unchanged for
                    // this device.
                    if (byteArray != null && byteArray.Length != 0)
                    {
                        m_bvcSupportPlaneAsSurroundingModel.Value = byteArray[0];
                    }
                }
            }
            if ((!m_ConfCameraPositionOptionsVC.LocalCartesianCoordinateSystem.MultipleValue && m_ConfCameraPositionOptionsVC.LocalCartesianCoordinateSystem.Value) || (!m_ConfCameraPositionOptionsVC.Wgs1984CoordinateSystem.MultipleValue && m_ConfCameraPositionOptionsVC.Wgs1984CoordinateSystem.Value))
            {
                list.Add(new ForwarderValue((OpCode)199167024u, 1, 1u, 5000, 0));
            }
            if (!m_ConfCameraPositionOptionsVC.OrientationCalibration.MultipleValue && m_ConfCameraPositionOptionsVC.OrientationCalibration.Value != 0)
            {
                list.Add(new ForwarderValue((OpCode)199560240u, 1, 1u, 5000, 0));
            }
            if (!m_bvcSupportPlaneAsSurroundingModel.MultipleValue && m_bvcSupportPlaneAsSurroundingModel.Value != 0)
            {
                list.Add(new ForwarderValue((OpCode)199298096u, 1, 1u, 5000, 0));
            }
            return list;
        }

        /// <summary>
        /// Callback for every load task. Errors are recorded on each reply, but the stage moves on
        /// only when ReceivedCount reaches RequestCount, which happens after the last reply of the
        /// stage.
        /// </summary>
        private void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
        {
            // A frozen control ignores replies, so neither the count nor the stage advances.
            if (State == ControlState.Freeze)
            {
                return;
            }
            AddErrorMessages(args);
            foreach (KeyValuePair<ushort, ForwarderValue> value in args.Values)
            {
                if (value.Value.RcpPlusValueStatus.ReceiveError > 0)
                {
                    ReadWriteError = true;
                    m_valueForwaderError = true;
                }
            }
            if (++ReceivedCount != RequestCount)
            {
                return;
            }
            // Any error in the stage stops loading and marks the parent group instead of showing
            // partial values.
            if (m_valueForwaderError)
            {
                SetErrorMessageInGroup(ParentControl);
                return;
            }
            // Stage 0 leads to stage 1 and stage 1 to InitGUI; with m_loadStage at -1 a late reply
            // does nothing.
            switch (m_loadStage)
            {
                case 0:
                    LoadValuesS1();
                    break;
                case 1:
                    m_loadStage = -1;
                    InitGUI();
                    SendEventValueReceived();
                    break;
            }
        }

        /// <summary>
        /// Clears all per-device data and merged containers so the next load starts empty;
        /// LoadValues calls it first, and the Dictionary.Add calls in stage 1 rely on that.
        /// </summary>
        public override void Reset()
        {
            m_mpPTZEnabled[0] = false;
            m_mpPTZEnabled[1] = false;
            m_mpPTZEnabled[2] = false;
            m_valueForwaderError = false;
            m_confCameraPositionOptions.Clear();
            m_confCameraPosition.Clear();
            m_confCameraOrientation.Clear();
            m_confCameraSurrounding.Clear();
            m_ConfCameraPositionOptionsVC.Reset();
            m_confCameraPositionVC.Reset();
            m_confCameraOrientationVC.Reset();
            m_bvcSupportPlaneAsSurroundingModel.Reset();
            m_confCameraSurroundingVC.Reset();
            base.Reset();
        }

        /// <summary>
        /// Turns the loaded data into control state: parses each device's stored position (3039),
        /// orientation (3045) and surrounding (3041) values, merges them, decides which groups are
        /// usable from the capabilities, sets choices, selections and values, and applies
        /// visibility last. Window updates stay locked throughout.
        /// </summary>
        private void InitGUI()
        {
            Info.IDynParentControl?.DynTabControl?.LockWindowUpdate();
            IEnumerable<IDynTableLayoutPanel> enumerable = m_registeredControlsByKey.Values.Select((IDynControl c) => c.Info.TableLayoutPanel).Where((IDynTableLayoutPanel t) => t != null).Distinct();
            RcpPlusValue rcpPlusValue = null;
            foreach (IDevice device in m_devices)
            {
                rcpPlusValue = device.GetDeviceValue(3039);
                if (rcpPlusValue != null)
                {
                    ConfCameraPosition confCameraPosition = new ConfCameraPosition(rcpPlusValue.GetByteArray(1));
                    // ContainsKey keeps a repeated InitGUI from throwing on Dictionary.Add; the
                    // first parsed value for each device is kept.
                    if (!m_confCameraPosition.ContainsKey(device))
                    {
                        m_confCameraPosition.Add(device, confCameraPosition);
                    }
                    // Every item's tag is assigned to the container in turn, so with several items
                    // the last one read is the one shown.
                    foreach (ConfCameraPositionItem positionItem in confCameraPosition.Items)
                    {
                        switch (positionItem.Tag)
                        {
                            case ConfCameraPositionTagEn.No:
                                m_confCameraPositionVC.Tag.Value = (byte)positionItem.Tag;
                                break;
                            case ConfCameraPositionTagEn.LocalString:
                                m_confCameraPositionVC.Tag.Value = (byte)positionItem.Tag;
                                m_confCameraPositionVC.X.Value = positionItem.XString;
                                m_confCameraPositionVC.Y.Value = positionItem.YString;
                                m_confCameraPositionVC.Z.Value = positionItem.ZString;
                                break;
                            case ConfCameraPositionTagEn.Wgs1984String:
                                m_confCameraPositionVC.Tag.Value = (byte)positionItem.Tag;
                                // WGS 84 values go into X as latitude and Y as longitude, matching
                                // how SaveValues reads LocationX and LocationY.
                                m_confCameraPositionVC.Y.Value = positionItem.LongitudeString;
                                m_confCameraPositionVC.X.Value = positionItem.LatitudeString;
                                m_confCameraPositionVC.Z.Value = positionItem.HeightString;
                                break;
                        }
                    }
                }
                rcpPlusValue = device.GetDeviceValue(3045);
                if (rcpPlusValue != null)
                {
                    ConfCameraOrientation confCameraOrientation = new ConfCameraOrientation(rcpPlusValue.GetByteArray(1));
                    if (!m_confCameraOrientation.ContainsKey(device))
                    {
                        m_confCameraOrientation.Add(device, confCameraOrientation);
                    }
                    foreach (ConfCameraOrientationItem orientationItem in confCameraOrientation.Items)
                    {
                        switch (orientationItem.Tag)
                        {
                            case OrientationCalibrationTagEn.No:
                                m_confCameraOrientationVC.Tag.Value = (byte)orientationItem.Tag;
                                break;
                            case OrientationCalibrationTagEn.PanOnlyString:
                                m_confCameraOrientationVC.Tag.Value = (byte)orientationItem.Tag;
                                m_confCameraOrientationVC.Pan.Value = orientationItem.PanString;
                                break;
                            case OrientationCalibrationTagEn.FullSupportString:
                                m_confCameraOrientationVC.Tag.Value = (byte)orientationItem.Tag;
                                m_confCameraOrientationVC.Pan.Value = orientationItem.PanString;
                                m_confCameraOrientationVC.Tilt.Value = orientationItem.TiltString;
                                m_confCameraOrientationVC.Roll.Value = orientationItem.RollString;
                                break;
                        }
                    }
                }
                // A device without a surrounding value skips the rest of the loop body; this is
                // the last step for each device, so nothing else is skipped.
                rcpPlusValue = device.GetDeviceValue(3041);
                if (rcpPlusValue == null)
                {
                    continue;
                }
                ConfCameraSurrounding confCameraSurrounding = new ConfCameraSurrounding(rcpPlusValue.GetByteArray(1));
                if (!m_confCameraSurrounding.ContainsKey(device))
                {
                    m_confCameraSurrounding.Add(device, confCameraSurrounding);
                }
                foreach (ConfCameraSurroundingItem surroundingItem in confCameraSurrounding.Items)
                {
                    switch (surroundingItem.Tag)
                    {
                        case ConfCameraSurroundingTagEn.No:
                            m_confCameraSurroundingVC.Tag.Value = (byte)surroundingItem.Tag;
                            break;
                        case ConfCameraSurroundingTagEn.ParallelString:
                            m_confCameraSurroundingVC.Tag.Value = (byte)surroundingItem.Tag;
                            m_confCameraSurroundingVC.Elevation.Value = surroundingItem.ElevationString;
                            break;
                    }
                }
            }
            // All groups start enabled and are then narrowed: calibration differing between
            // devices disables all three, while calibration No or PanOnly disables Type and mount
            // position but leaves Location usable.
            m_typeControlEnabled = true;
            m_locationControlEnabled = true;
            m_mountPositionControlEnabled = true;
            if (m_ConfCameraPositionOptionsVC.OrientationCalibration.MultipleValue)
            {
                m_typeControlEnabled = false;
                m_locationControlEnabled = false;
                m_mountPositionControlEnabled = false;
            }
            else
            {
                switch ((OrientationCalibrationEn)m_ConfCameraPositionOptionsVC.OrientationCalibration.Value)
                {
                    case OrientationCalibrationEn.No:
                    case OrientationCalibrationEn.PanOnly:
                        m_typeControlEnabled = false;
                        m_mountPositionControlEnabled = false;
                        break;
                }
            }
            if (!m_typeControlEnabled)
            {
                GetSlave("Type").Visible = false;
            }
            // When both coordinate flags are agreed, they alone decide Location, even after the
            // disagreement case above turned it off; both devices supporting WGS 84, for example,
            // turn it back on.
            if (!m_ConfCameraPositionOptionsVC.LocalCartesianCoordinateSystem.MultipleValue && !m_ConfCameraPositionOptionsVC.Wgs1984CoordinateSystem.MultipleValue)
            {
                m_locationControlEnabled = m_ConfCameraPositionOptionsVC.LocalCartesianCoordinateSystem.Value || m_ConfCameraPositionOptionsVC.Wgs1984CoordinateSystem.Value;
            }
            if (m_locationControlEnabled && !m_ConfCameraPositionOptionsVC.LocalCartesianCoordinateSystem.MultipleValue && !m_ConfCameraPositionOptionsVC.Wgs1984CoordinateSystem.MultipleValue && (m_ConfCameraPositionOptionsVC.LocalCartesianCoordinateSystem.Value || m_ConfCameraPositionOptionsVC.Wgs1984CoordinateSystem.Value))
            {
                // Builds the Location choices: "0=Not set" unless OrientationCalibration is 2,
                // then each supported system. Calibration 1 with both systems gives "0=Not
                // set|1=Cartesian|2=WGS 84"; calibration 2 with only WGS 84 gives "2=WGS 84".
                string text = "";
                if (m_ConfCameraPositionOptionsVC.OrientationCalibration.Value != 2)
                {
                    text = tr("0=Not set");
                }
                if (m_ConfCameraPositionOptionsVC.LocalCartesianCoordinateSystem.Value)
                {
                    if (text.Length > 0)
                    {
                        text += "|";
                    }
                    text += tr("1=Cartesian");
                }
                if (m_ConfCameraPositionOptionsVC.Wgs1984CoordinateSystem.Value)
                {
                    if (text.Length > 0)
                    {
                        text += "|";
                    }
                    text += tr("2=WGS 84");
                }
                GetSlave("Location").SetAttribute("valuemap", text);
                if (m_confCameraPositionVC.Tag.MultipleValue)
                {
                    GetSlave("Location").MultipleValue = true;
                }
                else
                {
                    // With calibration 2 agreed, a stored Cartesian or WGS 84 position also sets
                    // Type to "2", which the mount step below keeps.
                    bool fullSupport = false;
                    if (!m_ConfCameraPositionOptionsVC.OrientationCalibration.MultipleValue && m_ConfCameraPositionOptionsVC.OrientationCalibration.Value == 2)
                    {
                        fullSupport = true;
                    }
                    switch ((ConfCameraPositionTagEn)m_confCameraPositionVC.Tag.Value)
                    {
                        case ConfCameraPositionTagEn.No:
                            GetSlave("Location").ValueString = "0";
                            break;
                        case ConfCameraPositionTagEn.LocalString:
                            if (fullSupport)
                            {
                                GetSlave("Type").ValueString = "2";
                            }
                            GetSlave("Location").ValueString = "1";
                            break;
                        case ConfCameraPositionTagEn.Wgs1984String:
                            if (fullSupport)
                            {
                                GetSlave("Type").ValueString = "2";
                            }
                            GetSlave("Location").ValueString = "2";
                            break;
                    }
                }
                // Applies input ranges for the chosen system and fills the coordinate fields.
                SetLocationCoordinatesFromVZ();
            }
            // The mount position is derived only when tag, tilt and roll are single values;
            // otherwise MountPosition is marked as multiple.
            if (!m_confCameraOrientationVC.Tag.MultipleValue && !m_confCameraOrientationVC.Tilt.MultipleValue && !m_confCameraOrientationVC.Roll.MultipleValue)
            {
                // 4 is the custom position used by default; a tag byte of 0 means no orientation
                // is stored.
                int mountPosition = 4;
                if (m_confCameraOrientationVC.Tag.Value == 0)
                {
                    mountPosition = NOT_SET;
                }
                switch ((OrientationCalibrationEn)m_ConfCameraPositionOptionsVC.OrientationCalibration.Value)
                {
                    case OrientationCalibrationEn.No:
                        // Without calibration MountPosition is never editable and no angle may be
                        // edited.
                        GetSlave("MountPosition").AlwaysDisabled = true;
                        m_mpPTZEnabled[0] = false;
                        m_mpPTZEnabled[1] = false;
                        m_mpPTZEnabled[2] = false;
                        break;
                    case OrientationCalibrationEn.PanOnly:
                        m_mpPTZEnabled[0] = true;
                        m_mpPTZEnabled[1] = false;
                        m_mpPTZEnabled[2] = false;
                        break;
                    case OrientationCalibrationEn.FullSupport:
                        GetSlave("MountPosition").SetAttribute("valuemap", tr("1=Wall|3=Ceiling|4=Custom"));
                        m_mpPTZEnabled[0] = true;
                        m_mpPTZEnabled[1] = true;
                        m_mpPTZEnabled[2] = true;
                        // Preset detection truncates the angles to whole degrees. With roll 0,
                        // tilt 0 gives 1, tilt 90 gives 3, tilt 270 gives 2, and anything else
                        // stays 4. Tilt 90.4 truncates to 90 and selects 3, while 89.7 truncates
                        // to 89 and stays custom.
                        if (mountPosition != NOT_SET && (int)GuardedConvert.ToDouble(m_confCameraOrientationVC.Roll.Value) == 0)
                        {
                            if ((int)GuardedConvert.ToDouble(m_confCameraOrientationVC.Tilt.Value) == 0)
                            {
                                mountPosition = 1;
                            }
                            else if ((int)GuardedConvert.ToDouble(m_confCameraOrientationVC.Tilt.Value) == 90)
                            {
                                mountPosition = 3;
                            }
                            else if ((int)GuardedConvert.ToDouble(m_confCameraOrientationVC.Tilt.Value) == 270)
                            {
                                mountPosition = 2;
                            }
                        }
                        break;
                }
                // Type is set from the mount position, keeping a "2" set by the location step
                // above.
                if (mountPosition == NOT_SET)
                {
                    GetSlave("Type").ValueString = "0";
                }
                else if (GetSlave("Type").ValueString != "2")
                {
                    GetSlave("Type").ValueString = "1";
                }
                GetSlave("MountPosition").ValueString = mountPosition.ToString();
                if (m_confCameraOrientationVC.Pan.MultipleValue)
                {
                    GetSlave("MountPositionPan").MultipleValue = true;
                }
                else
                {
                    GetSlave("MountPositionPan").ValueString = m_confCameraOrientationVC.Pan.Value;
                }
                if (m_confCameraOrientationVC.Tilt.MultipleValue)
                {
                    GetSlave("MountPositionTilt").MultipleValue = true;
                }
                else
                {
                    GetSlave("MountPositionTilt").ValueString = m_confCameraOrientationVC.Tilt.Value;
                }
                if (m_confCameraOrientationVC.Roll.MultipleValue)
                {
                    GetSlave("MountPositionRoll").MultipleValue = true;
                }
                else
                {
                    GetSlave("MountPositionRoll").ValueString = m_confCameraOrientationVC.Roll.Value;
                }
            }
            else
            {
                GetSlave("MountPosition").MultipleValue = true;
            }
            // CameraHeight is hidden unless the support-plane value is agreed and nonzero.
            if (m_bvcSupportPlaneAsSurroundingModel.MultipleValue || m_bvcSupportPlaneAsSurroundingModel.Value == 0)
            {
                GetSlave("CameraHeight").Visible = false;
            }
            else if (!m_confCameraSurroundingVC.Tag.MultipleValue)
            {
                GetSlave("CameraHeight").ValueString = m_confCameraSurroundingVC.Elevation.Value;
            }
            else
            {
                GetSlave("CameraHeight").MultipleValue = true;
            }
            // Visibility is applied last, once Type, Location and MountPosition hold their loaded
            // values.
            EnableLocationControls();
            EnableMountPositionControls();
            Info.IDynParentControl?.DynTabControl?.UnLockWindowUpdate();
        }

        /// <summary>
        /// Sets the coordinate controls' ranges for the current Location choice and fills them from
        /// the merged stored position. Choice 1 gives all three fields ±32767 with 5 decimals;
        /// choice 2 gives X and Y 0 to 360 with 12 decimals and Z ±32767, the same limits
        /// SaveValues applies.
        /// </summary>
        private void SetLocationCoordinatesFromVZ()
        {
            IDynControl locationControl = GetSlave("Location");
            if (locationControl != null && !locationControl.MultipleValue)
            {
                switch (locationControl.ValueString)
                {
                    case "1":
                        {
                            foreach (IDynControl coordinateControl in GetSlaves2("LocationX", "LocationY", "LocationZ"))
                            {
                                coordinateControl.SetAttribute("decimalplaces", "5");
                                coordinateControl.SetAttribute("minval", "-32767");
                                coordinateControl.SetAttribute("maxval", "32767");
                            }
                            break;
                        }
                    case "2":
                        {
                            foreach (IDynControl degreeControl in GetSlaves2("LocationX", "LocationY"))
                            {
                                degreeControl.SetAttribute("decimalplaces", "12");
                                degreeControl.SetAttribute("minval", "0");
                                degreeControl.SetAttribute("maxval", "360");
                            }
                            GetSlave("LocationZ").SetAttribute("decimalplaces", "5");
                            GetSlave("LocationZ").SetAttribute("minval", "-32767");
                            GetSlave("LocationZ").SetAttribute("maxval", "32767");
                            break;
                        }
                }
            }
            // Values are filled for every choice, including 0 and multiple, where
            // EnableLocationControls hides the fields.
            if (m_confCameraPositionVC.X.MultipleValue)
            {
                GetSlave("LocationX").MultipleValue = true;
            }
            else
            {
                GetSlave("LocationX").ValueString = m_confCameraPositionVC.X.Value;
            }
            if (m_confCameraPositionVC.Y.MultipleValue)
            {
                GetSlave("LocationY").MultipleValue = true;
            }
            else
            {
                GetSlave("LocationY").ValueString = m_confCameraPositionVC.Y.Value;
            }
            if (m_confCameraPositionVC.Z.MultipleValue)
            {
                GetSlave("LocationZ").MultipleValue = true;
            }
            else
            {
                GetSlave("LocationZ").ValueString = m_confCameraPositionVC.Z.Value;
            }
        }

        /// <summary>
        /// Called when the Location choice changes. If the new choice's number equals the loaded
        /// tag byte, the stored coordinates come back; any other choice starts from zeros. If the
        /// stored tag matches 1 and the user picks 2 and then 1 again, the fields show 0, 0, 0 and
        /// then the stored values.
        /// </summary>
        private void SetLocationCoordinates()
        {
            IDynControl locationControl = GetSlave("Location");
            if (locationControl == null)
            {
                return;
            }
            foreach (IDynControl control in GetSlaves2("LocationX", "LocationY", "LocationZ"))
            {
                control.Reset();
            }
            if (m_confCameraPositionVC.Tag.Value == (byte)GuardedConvert.ToInt32(locationControl.ValueString))
            {
                SetLocationCoordinatesFromVZ();
                return;
            }
            GetSlave("LocationX").ValueString = "0";
            GetSlave("LocationY").ValueString = "0";
            GetSlave("LocationZ").ValueString = "0";
        }

        /// <summary>
        /// Applies the preset angles for the chosen mount position, the reverse of the detection in
        /// InitGUI: 1 sets tilt 0, 2 tilt 270 and 3 tilt 90, each with roll 0. Position 4 and any
        /// other value restore the stored tilt and roll, or mark them multiple where the merged
        /// value is multiple.
        /// </summary>
        private void SetMountPositionCoordinates()
        {
            IDynControl mountPositionControl = GetSlave("MountPosition");
            if (mountPositionControl == null)
            {
                return;
            }
            foreach (IDynControl control in GetSlaves2("MountPositionTilt", "MountPositionRoll"))
            {
                control.Reset();
            }
            int mountPosition = GuardedConvert.ToInt32(mountPositionControl.ValueString);
            if (mountPosition >= 1 && mountPosition <= 3)
            {
                GetSlave("MountPositionRoll").ValueString = "0";
            }
            else if (m_confCameraOrientationVC.Roll.MultipleValue)
            {
                GetSlave("MountPositionRoll").MultipleValue = true;
            }
            else
            {
                GetSlave("MountPositionRoll").ValueString = m_confCameraOrientationVC.Roll.Value;
            }
            switch (mountPosition)
            {
                case 1:
                    GetSlave("MountPositionTilt").ValueString = "0";
                    break;
                case 2:
                    GetSlave("MountPositionTilt").ValueString = "270";
                    break;
                case 3:
                    GetSlave("MountPositionTilt").ValueString = "90";
                    break;
                default:
                    if (m_confCameraOrientationVC.Tilt.MultipleValue)
                    {
                        GetSlave("MountPositionTilt").MultipleValue = true;
                    }
                    else
                    {
                        GetSlave("MountPositionTilt").ValueString = m_confCameraOrientationVC.Tilt.Value;
                    }
                    break;
            }
        }

        /// <summary>
        /// Parses with the invariant culture, allowing only a leading sign and a decimal point,
        /// clamps to [min, max] and truncates (does not round) to postdec decimals. Unparsable
        /// input, including an empty string, "1,5" or "1e3", returns "0". With postdec 5,
        /// "1.23456789" becomes "1.23456".
        /// </summary>
        private string FixRangeFloat(string val, int min, int max, int postdec)
        {
            double result = 0.0;
            if (!double.TryParse(val, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out result))
            {
                return "0";
            }
            result = Math.Min(Math.Max((double)min, result), (double)max);
            string text = result.ToString(System.Globalization.CultureInfo.InvariantCulture);
            int dotIndex = text.IndexOf('.');
            if (dotIndex >= 0 && text.Length - dotIndex - 1 > postdec)
            {
                text = text.Substring(0, dotIndex + postdec + 1);
            }
            return text;
        }

        /// <summary>
        /// Parses like FixRangeFloat, then wraps into [0, 360) and truncates to postdec decimals. A
        /// negative value is first moved into (0, 360] by adding 360 to its remainder, so -30
        /// becomes 330, and -720 becomes 360, which the second modulo turns into 0; 725 becomes 5.
        /// </summary>
        private string FixDegreeFloat(string val, int postdec)
        {
            double result = 0.0;
            if (!double.TryParse(val, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out result))
            {
                return "0";
            }
            if (result < 0.0)
            {
                result = result % 360.0 + 360.0;
            }
            result %= 360.0;
            string text = result.ToString(System.Globalization.CultureInfo.InvariantCulture);
            int dotIndex = text.IndexOf('.');
            if (dotIndex >= 0 && text.Length - dotIndex - 1 > postdec)
            {
                text = text.Substring(0, dotIndex + postdec + 1);
            }
            return text;
        }

        /// <summary>
        /// Location, its coordinates and MountPositionPan are hidden when the group is disabled, or
        /// when Type is in use and is not a single "2". When the group is shown, the coordinate
        /// labels follow the choice, and the coordinates and pan are hidden for "0" or for multiple
        /// values.
        /// </summary>
        private void EnableLocationControls()
        {
            IDynControl typeControl = GetSlave("Type");
            // If the Type control is missing while Type is in use, nothing changes. If Type is not
            // in use, the Type control is not dereferenced below.
            if (typeControl == null && m_typeControlEnabled)
            {
                return;
            }
            if (!m_locationControlEnabled || (m_typeControlEnabled && (typeControl.MultipleValue || typeControl.ValueString != "2")))
            {
                SetControlVisibleByKey(new string[5] { "Location", "LocationX", "LocationY", "LocationZ", "MountPositionPan" }, visible: false);
                return;
            }
            GetSlave("Location").Visible = true;
            IDynControl locationControl = GetSlave("Location");
            if (locationControl == null)
            {
                return;
            }
            bool showCoordinates = true;
            if (locationControl.MultipleValue)
            {
                showCoordinates = false;
            }
            else
            {
                switch (locationControl.ValueString)
                {
                    case "0":
                        showCoordinates = false;
                        break;
                    case "1":
                        // Choice 1 labels all axes in metres; choice 2 relabels X and Y as
                        // latitude and longitude, matching how SaveValues maps them.
                        GetSlave("LocationX").Info.Label = "X [m]";
                        GetSlave("LocationY").Info.Label = "Y [m]";
                        GetSlave("LocationZ").Info.Label = "Z [m]";
                        showCoordinates = true;
                        break;
                    case "2":
                        GetSlave("LocationX").Info.Label = "Latitude";
                        GetSlave("LocationY").Info.Label = "Longitude";
                        GetSlave("LocationZ").Info.Label = "Ground level [m]";
                        showCoordinates = true;
                        break;
                }
            }
            // MountPositionPan is shown together with the coordinate fields rather than with the
            // mount group; EnableMountPositionControls only sets whether it is editable.
            SetControlVisibleByKey(new string[4] { "LocationX", "LocationY", "LocationZ", "MountPositionPan" }, showCoordinates);
        }

        /// <summary>
        /// Shows or hides MountPosition, tilt, roll and CameraHeight together, then sets which
        /// angles are editable. The group is hidden when disabled, or when Type is in use and is
        /// multiple or "0".
        /// </summary>
        private void EnableMountPositionControls()
        {
            IDynControl typeControl = GetSlave("Type");
            if (typeControl == null && m_typeControlEnabled)
            {
                return;
            }
            bool showMountControls = true;
            if (!m_mountPositionControlEnabled || (m_typeControlEnabled && (typeControl.MultipleValue || typeControl.ValueString == "0")))
            {
                showMountControls = false;
            }
            SetControlVisibleByKey(new string[4] { "MountPosition", "MountPositionTilt", "MountPositionRoll", "CameraHeight" }, showMountControls);
            if (!showMountControls)
            {
                return;
            }
            IDynControl mountPositionControl = GetSlave("MountPosition");
            if (mountPositionControl == null)
            {
                return;
            }
            IEnumerable<IDynControl> slaves = GetSlaves2("MountPositionPan", "MountPositionTilt", "MountPositionRoll");
            // With several mount positions or none selected, no angle may be edited. Presets 1 to
            // 3 allow at most pan, per m_mpPTZEnabled[0], since SetMountPositionCoordinates fixes
            // their tilt and roll. Custom position 4 follows all three per-angle flags.
            if (mountPositionControl.MultipleValue)
            {
                foreach (IDynControl mountAngleControl in slaves)
                {
                    mountAngleControl.AlwaysDisabled = true;
                }
                return;
            }
            switch (mountPositionControl.ValueString)
            {
                case "0":
                    foreach (IDynControl angleControl in slaves)
                    {
                        angleControl.AlwaysDisabled = true;
                    }
                    break;
                case "1":
                case "2":
                case "3":
                    GetSlave("MountPositionPan").AlwaysDisabled = !m_mpPTZEnabled[0];
                    foreach (IDynControl tiltRollControl in GetSlaves2("MountPositionTilt", "MountPositionRoll"))
                    {
                        tiltRollControl.AlwaysDisabled = true;
                    }
                    break;
                case "4":
                    GetSlave("MountPositionPan").AlwaysDisabled = !m_mpPTZEnabled[0];
                    GetSlave("MountPositionTilt").AlwaysDisabled = !m_mpPTZEnabled[1];
                    GetSlave("MountPositionRoll").AlwaysDisabled = !m_mpPTZEnabled[2];
                    break;
            }
        }

        /// <summary>
        /// Translates interface text under the "DynCameraLocation" context.
        /// </summary>
        private static string tr(string text)
        {
            return Translator.Translate("DynCameraLocation", text);
        }
    }
}
