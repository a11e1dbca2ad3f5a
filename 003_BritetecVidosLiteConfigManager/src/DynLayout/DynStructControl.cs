/*
 * Binds a device parameter that arrives as one byte buffer per target to many child editors, each
 * showing one field of that buffer. The 'structinfo' attribute is parsed into field layouts keyed
 * by cid. AddValue stores each target's buffer, and OnValuesLoaded and every later AddValue decode
 * fields with GetValue into editors and attribute targets. SaveValues works the other way: it
 * compares each editor's text with the decoded field, writes changes with SetValue, converts the
 * buffer according to m_valdt and sends it. With 'createControls' and 'itemLen' the buffer is read
 * as fixed-size rows, and editors are keyed 'row.cid'.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

using System.Text;

using System.Windows.Forms;


using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;

using TargetMode = Britetec.VidosLite.ConfigManager.Controls.TargetMode;
using DataType = Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Data.DataType;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DynStructControl : DynControlManager<object>
    {

        protected string m_cmd = "";
        /// <summary>
        /// Value format taken from the 'id' attribute; it picks the object-to-bytes conversion in
        /// ConvertObjectToByteArray and ConvertByteArrayToObject. It stays -1 when 'id' is shorter
        /// than 13 characters, and raw byte arrays are then passed through.
        /// </summary>
        private int m_valdt = -1;

        /// <summary>
        /// When true, buffers are keyed by device (and video line) and saved through the protocol
        /// manager. When false, they are keyed by control id and saved with SaveValue.
        /// </summary>
        protected bool m_usedev = true;
        protected string m_structInfo = "";
        /// <summary>
        /// Bytes per row in row mode; row n starts at (n - 1) * m_itemLen in each buffer.
        /// </summary>
        protected int m_itemLen = 0;
        /// <summary>
        /// Number of rows shown, recomputed on every push from the shortest buffer.
        /// </summary>
        protected int m_itemsCount = 0;

        /// <summary>
        /// Selects row mode; it only takes effect when m_itemLen is also positive.
        /// </summary>
        protected bool m_createControls = false;

        /// <summary>
        /// Key suffix of the editor that shows the row number; its value is set here and never
        /// written back.
        /// </summary>
        protected string m_rowIndexControl = "";

        /// <summary>
        /// Held while saving, pushing values to editors and registering, so these do not
        /// interleave.
        /// </summary>
        protected object m_lock = new object();

        /// <summary>
        /// Field layouts keyed by cid; every lookup by editor key or attribute key goes through
        /// this table.
        /// </summary>
        protected Dictionary<string, StructInfo> m_structInfoByKey = new Dictionary<string, StructInfo>();
        /// <summary>
        /// Copy of the view's targets made in LoadValues. SaveValues, Set and GetDeviceAndCamera
        /// read it, so LoadValues must have run with m_usedev set first.
        /// </summary>
        protected IoTarget m_target;

        /// <summary>
        /// Editors bound by field key (non-row mode), keyed by the editor's own Info.ID; duplicates
        /// are ignored in RegisterControl.
        /// </summary>
        protected ConcurrentDictionary<string, IDynControl> m_registeredControlsByID = new ConcurrentDictionary<string, IDynControl>();

        /// <summary>
        /// Latest raw buffer per target. The key is a device URL id, a device id plus '[cid]' in
        /// video-input mode, or the control id when m_usedev is false.
        /// </summary>
        protected ConcurrentDictionary<string, byte[]> m_valueByTarget = new ConcurrentDictionary<string, byte[]>();

        public override ClassInfo ClassInfo
        {
            get
            {
                return GetClassInfo();
            }
        }

        /// <summary>
        /// Feeds every stored buffer into a ByteArrayValueContainer, caches the container's
        /// MultipleValue flag in m_multipleValue and returns it. The setter only overwrites the
        /// cache until the next read.
        /// </summary>
        public override bool MultipleValue
        {
            get
            {
                var t = new ByteArrayValueContainer();
                foreach (var v in m_valueByTarget)
                {
                    t.Value = v.Value;
                }

                m_multipleValue = t.MultipleValue;

                return m_multipleValue;
            }
            set
            {
                m_multipleValue = value;
            }
        }

        protected DynStructControl()
        {
            m_control = new object();
        }

        /// <summary>
        /// Parses m_structInfo, entries separated by ';' and 'key:value' pairs separated by ','.
        /// Example: "cid:a,dt:uint16,ibyte:2;cid:b,dt:ascii,prev:a" gives field a at byte 2, length
        /// 2, and a 0-terminated string b right after it.
        /// </summary>
        private void CreateStructInfoItems()
        {
            var infoArr = m_structInfo.Split(";".ToCharArray());
            foreach (var info in infoArr)
            {
                var infoKeyValues = info.Split(',');
                if (infoKeyValues == null || infoKeyValues.Length == 0) continue;

                int sumiByte = 0;

                var structInfo = new StructInfo();

                foreach (var keyValueStr in infoKeyValues)
                {
                    // Pairs are handled in the order written. A 'dt' that follows an explicit
                    // 'lbyte' overwrites Lbyte for the fixed-width types.
                    var keyVal = keyValueStr.Split(":".ToCharArray());
                    if (keyVal == null || keyVal.Length == 0) continue;

                    var key = keyVal[0];
                    switch (key)
                    {
                        case "cid":
                            // 'cid' and 'dt' need a value after the colon; for the numeric keys
                            // below, a missing or non-numeric value is swallowed and the field
                            // keeps its default.
                            structInfo.CID = keyVal[1];
                            break;
                        case "dt":
                            var dataTypeStr = keyVal[1];
                            switch (dataTypeStr)
                            {
                                case "bool":
                                    structInfo.DataType = DataType.BOOL;
                                    structInfo.Lbyte = 1;
                                    break;
                                case "int8":
                                    structInfo.DataType = DataType.SINT8;
                                    structInfo.Lbyte = 1;
                                    break;
                                case "uint8":
                                    structInfo.DataType = DataType.UINT8;
                                    structInfo.Lbyte = 1;
                                    break;
                                case "int16":
                                    structInfo.DataType = DataType.SINT16;
                                    structInfo.Lbyte = 2;
                                    break;
                                case "uint16":
                                    structInfo.DataType = DataType.UINT16;
                                    structInfo.Lbyte = 2;
                                    break;
                                case "int32":
                                    structInfo.DataType = DataType.SINT32;
                                    structInfo.Lbyte = 4;
                                    break;
                                case "uint32":
                                    structInfo.DataType = DataType.UINT32;
                                    structInfo.Lbyte = 4;
                                    break;
                                case "deg32":
                                    structInfo.DataType = DataType.DEG32;
                                    structInfo.Lbyte = 4;
                                    break;
                                case "uint64":
                                    structInfo.DataType = DataType.UINT64;
                                    structInfo.Lbyte = 8;
                                    break;
                                // The ascii, unicode, ip and rgb types set no Lbyte. Unless
                                // 'lbyte' is given it stays 0, and StructItemLength then measures
                                // the field inside the buffer.
                                case "ascii":
                                    structInfo.DataType = DataType.STR;
                                    break;
                                case "unicode":
                                    structInfo.DataType = DataType.STRUNICODE;
                                    break;
                                case "ip":
                                    structInfo.DataType = DataType.IPADDRESS;
                                    break;
                                case "rgb":
                                    structInfo.DataType = DataType.RGB;
                                    break;
                                default:
                                    // Any type name starting with "list" is handed whole to
                                    // KeyValueArrayParser, which defines the header and item sizes
                                    // used to read and write it.
                                    if (dataTypeStr.StartsWith("list"))
                                    {
                                        structInfo.Parser = new KeyValueArrayParser(dataTypeStr);
                                        structInfo.DataType = DataType.KeyValueArrayParser;
                                    }
                                    break;

                            }
                            break;
                        case "ibyte":
                            try
                            {
                                structInfo.Ibyte = Convert.ToInt32(keyVal[1]);
                            }
                            catch
                            {
                            }
                            break;
                        case "lbyte":
                            try
                            {
                                structInfo.Lbyte = Convert.ToInt32(keyVal[1]);
                            }
                            catch
                            {
                            }
                            break;
                        case "ibit":
                            try
                            {
                                structInfo.Ibit = Convert.ToInt32(keyVal[1]);
                            }
                            catch
                            {
                            }
                            break;
                        case "lbit":
                            try
                            {
                                structInfo.Lbit = Convert.ToInt32(keyVal[1]);
                            }
                            catch
                            {
                            }
                            break;
                        // The referenced cid must appear in an earlier entry, because only fields
                        // already added can be found. An unknown name is logged and Previous stays
                        // null.
                        case "prev":
                            try
                            {
                                structInfo.Previous = m_structInfoByKey[keyVal[1]];
                            }
                            catch
                            {
                                CmLog.Log(LoggingType.Warning, "DynStructControl: unkown tag " + keyVal[1]);
                            }
                            break;
                        default:
                            break;
                    }
                }

                // A positive ibyte is kept. Otherwise Ibyte becomes 0, which with 'prev' means the
                // field starts directly after the previous one.
                if (structInfo.Ibyte > 0)
                {
                    sumiByte = structInfo.Ibyte;
                }
                else
                    structInfo.Ibyte = sumiByte;
                sumiByte += structInfo.Lbyte;

                // Dictionary.Add throws on a duplicate cid, so cids must be unique across every
                // 'structinfo' value applied. An empty entry, such as one after a trailing ';',
                // adds a field under an empty cid.
                m_structInfoByKey.Add(structInfo.CID, structInfo);
            }
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new DynStructControl();
        }

        private static ClassInfo m_classInfo;
        /// <summary>
        /// Builds the shared class descriptor on first use. Both factories ignore the attributes
        /// and return a new instance.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("structcontrol");

                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);

            switch (key)
            {
                case "cmd":
                    Info.ID = val;
                    break;
                // The value format comes from fixed character positions. Characters 9 and 10 are
                // read as digits of a base-16 number; for example '0','8' gives 8 and '1','0'
                // gives 16. A 'C' or 'c' at position 10 gives 12 directly.
                case "id":
                    if (val.Length >= 13)
                    {
                        if (val[10] == 'C' || val[10] == 'c')
                        {
                            m_valdt = 12;
                            break;
                        }
                        m_valdt = (val[9] - 48) * 16 + val[10] - 48;
                    }
                    break;
                case "usedev":
                    try
                    {
                        m_usedev = Convert.ToBoolean(val);
                    }
                    catch
                    {
                    }
                    break;
                // Layouts are parsed as soon as the attribute arrives, so 'prev' links resolve
                // only within the fields parsed so far.
                case "structinfo":
                    m_structInfo = val;
                    CreateStructInfoItems();
                    break;
                // Unlike 'usedev', a malformed 'itemLen' or 'createControls' value throws out of
                // SetAttribute.
                case "itemLen":
                    m_itemLen = Convert.ToInt32(val);
                    break;
                case "createControls":
                    m_createControls = Convert.ToBoolean(val);
                    break;
                case "rowIndexControl":
                    m_rowIndexControl = val;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Does nothing when the view has no device list. Otherwise it clears old buffers, starts a
        /// load and requests Info.ID once; values come back through AddValue.
        /// </summary>
        public override void LoadValues()
        {
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null)
                return;

            Reset();

            BeginLoad(m_usedev ? 1 : 0);

            // m_target is rebuilt on every load; the save and lookup paths read it later.
            if (m_usedev)
            {
                m_target = new IoTarget(Info.IDynParentControl.IResourceView.Targets);
            }
            else
                m_requestCount++;

            LoadValue(Info.ID, GetValueOptions(null));

            EndLoad();
        }

        /// <summary>
        /// For each target buffer: find its device and camera, write changed editor values into the
        /// buffer, convert the buffer and send it. The first failure stops the loop; buffers
        /// already sent for earlier targets stay sent.
        /// </summary>
        public override void SaveValues()
        {
            BeginSave();
            bool error = false;

            lock (m_lock)
            {
                foreach (var v in m_valueByTarget)
                {
                    IDevice device = null;
                    Camera camera = null;

                    // With a stream id, the key is split into device id and video line, and the
                    // coder's line is mapped to a camera id. When no device or camera matches,
                    // they stay null and no error is raised.
                    if (Info.StreamID > 0)
                    {
                        string targetID;
                        int vl;

                        if (GetDeviceIDVideoLine(v.Key, out targetID, out vl))
                        {
                            foreach (var d in m_target.Devices)
                            {
                                if (d.URL.ID == targetID)
                                {
                                    device = d;
                                    ushort cID = 0;
                                    // A device without RcppDeviceClass maps to camera id 0.
                                    if (device.RcppDeviceClass != null)
                                        cID = device.RcppDeviceClass.GetVideoLineOfCoder((ushort)vl);
                                    foreach (var c in m_target.Cameras)
                                    {
                                        if (c.Device.URL.ID == device.URL.ID && c.ID == cID)
                                        {
                                            camera = (Camera)c;
                                            break;
                                        }
                                    }
                                    break;
                                }
                            }

                        }
                    }
                    else if (m_usedev && !GetDeviceAndCamera(v.Key, ref device, ref camera))
                    {
                        // With devices, a target whose device or camera can no longer be found
                        // marks the whole save as failed.
                        error = true;
                        break;
                    }

                    var arr = v.Value;
                    // Targets with no buffer yet are skipped and nothing is sent for them.
                    if (arr == null || arr.Length == 0) continue;

                    // Row mode goes through the base class's key map, whose keys look like
                    // "3.speed", and writes each field at its row's offset.
                    if (m_createControls && m_itemLen > 0)
                    {
                        foreach (var ct in m_registeredControlsByKey)
                        {
                            if (ct.Value.AlwaysDisabled)
                                continue;

                            var keys = ct.Key.Split('.');
                            if (keys.Length != 2 || !m_structInfoByKey.TryGetValue(keys[1], out var structInfo))
                                continue;

                            // Row 3 with m_itemLen 12 gives offset (3 - 1) * 12 = 24.
                            var siStartOffset = (GuardedConvert.ToInt32(keys[0]) - 1) * m_itemLen;

                            // A failed write sets error and stops this loop; the check below then
                            // stops all targets.
                            if (!CheckSetValue(ref arr, ct.Value, structInfo, siStartOffset, ref error))
                                break;
                        }

                    }
                    else
                    {
                        // Non-row mode resolves each editor's field through
                        // ControlManagerTools.GetTarget on its id and writes at offset 0.
                        foreach (var ct in m_registeredControlsByID)
                        {
                            var key = ControlManagerTools.GetTarget(ct.Key);
                            if (string.IsNullOrEmpty(key))
                                continue;

                            var idc = ct.Value;
                            if (idc == null || idc.AlwaysDisabled)
                                continue;

                            if (!m_structInfoByKey.TryGetValue(key, out var structInfo))
                                continue;

                            if (!CheckSetValue(ref arr, ct.Value, structInfo, 0, ref error))
                                break;
                        }
                    }

                    if (error)
                        break;

                    // The buffer may have been replaced by SetValue (variable-length fields), so
                    // arr, not v.Value, is converted.
                    var val = ConvertByteArrayToObject(arr);
                    if (m_usedev)
                    {
                        // Each send targets only this buffer's device. In video-input mode it also
                        // targets its camera; otherwise the target's Update fills in the rest.
                        var l = new List<IDevice>() { device };
                        var targ = new IoTarget
                        {
                            Devices = l
                        };
                        if (TargetMode == TargetMode.VideoInputs)
                        {
                            targ.Cameras = new List<ISubDevice>() { camera };
                        }
                        else
                        {
                            targ.Update();
                        }
                        targ.SelectionMode = TargetMode;

                        var protM = Info.ProtocolManager();
                        if (protM != null)
                        {
                            // Counted before the call so the reply is tracked while the save is
                            // open.
                            m_requestCount++;
                            protM.SaveValue(val, Info.ID, GetValueOptions(null), targ, this);
                        }
                    }
                    else
                    {
                        m_requestCount++;
                        SaveValue(Info.ID, val);
                    }
                }
            }

            // On failure every editor bound by id gets the message, and the control is flagged
            // with a read/write error.
            if (error)
            {
                foreach (var v in m_registeredControlsByID)
                {
                    v.Value.AddErrorMessage("Error setting value");
                }
                ReadWriteError = true;
            }

            EndSave();
        }

        /// <summary>
        /// Writes one editor's text into the buffer if it differs from the decoded field. Returns
        /// false only when the write fails, and then sets error. An unreadable field is left alone
        /// and counts as success, without clearing the editor's changed flag.
        /// </summary>
        private bool CheckSetValue(ref byte[] arr, IDynControl idc, StructInfo structInfo, int itemStartOffset, ref bool error)
        {
            string checkVal = "";
            if (!GetValue(arr, structInfo, itemStartOffset, ref checkVal))
                return true;

            var val = idc.ValueString;
            if (checkVal != val)
            {
                if (!SetValue(ref arr, structInfo, itemStartOffset, val))
                {
                    error = true;
                    return false;
                }
            }

            // Reached both when unchanged and when written, so the editor is no longer marked
            // dirty.
            idc.IsValueChanged = false;

            return true;
        }



        /// <summary>
        /// Also drops all stored buffers, so decoding after a reset finds no values until AddValue
        /// runs again.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            m_valueByTarget.Clear();
        }


        /// <summary>
        /// Stores one target's reply. Values are dropped while frozen, when null, when no options
        /// are given, or when they cannot be converted to bytes.
        /// </summary>
        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            if (State == ControlState.Freeze)
                return;

            if (val == null)
                return;

            if (vo == null) return;

            // vo.Device is dereferenced without a check, so replies must carry their device.
            var deviceID = vo.Device.URL.ID;

            if (TargetMode == TargetMode.VideoInputs)
            {
                uint n = 0;
                ushort cid = 0;

                // In video-input mode the camera id comes from the control id, and the key
                // becomes, for example, "X[2]"; GetDeviceIDVideoLine splits it again.
                if (!RcpPlusValue.ParseControlId(id, ref n, ref cid))
                    return;

                deviceID += "[" + cid.ToString() + "]";
            }

            byte[] valArr = null; ;
            if (!ConvertObjectToByteArray(val, ref valArr))
                return;

            // A repeated reply for the same key replaces the earlier buffer.
            if (m_usedev)
            {
                m_valueByTarget.AddOrUpdate(deviceID, valArr, (k, v) => { return valArr; });
            }
            else
                m_valueByTarget.AddOrUpdate(id, valArr, (k, v) => { return valArr; });

            // During loading, replies are only counted; CheckReceiveStatus decides when loading is
            // complete.
            if (State != ControlState.Loaded)
            {
                ReceivedCount++;
                CheckReceiveStatus();
                return;
            }

            // After loading, each reply immediately refreshes every editor and attribute.
            SetValueToRegisteredControls();
        }

        /// <summary>
        /// Returns one field decoded from every buffer at offset 0, so row fields cannot be read
        /// this way. It returns null for an unknown key, or when the container reports different
        /// values across targets.
        /// </summary>
        public override object Get(string key)
        {
            if (string.IsNullOrEmpty(key))
                return null;

            // Prefixing a key with "ismultiple:" returns the multiple-value flag as the string
            // "True" or "False" instead of the value.
            var multiplePrefix = "ismultiple:";
            bool askMultiple = false;
            if (key.StartsWith(multiplePrefix))
            {
                key = key.Substring(multiplePrefix.Length);
                askMultiple = true;
            }

            if (!m_structInfoByKey.ContainsKey(key))
                return null;

            var structInfo = m_structInfoByKey[key];
            var sVal = new StringValueContainer();
            foreach (var v in m_valueByTarget)
            {
                var arr = v.Value;
                if (arr == null || arr.Length == 0) continue;
                string val = "";
                if (GetValue(arr, structInfo, 0, ref val))
                    sVal.Value = val;
            }

            if (askMultiple)
                return sVal.MultipleValue.ToString();

            if (sVal.MultipleValue)
                return null;

            return sVal.Value;
        }

        /// <summary>
        /// Writes val into one field of every target's buffer. For arrays SetValue replaces, the
        /// dictionary stores the new buffer.
        /// </summary>
        public override void Set(string key, object val)
        {
            if (string.IsNullOrEmpty(key))
                return;

            foreach (var v in m_valueByTarget)
            {
                IDevice device = null;
                Camera camera = null;
                // One target missing from m_target ends the whole call, so later targets are not
                // updated either.
                if (m_usedev && !GetDeviceAndCamera(v.Key, ref device, ref camera))
                    return;

                var arr = v.Value;
                if (arr == null || arr.Length == 0 || !m_structInfoByKey.ContainsKey(key)) continue;

                var structInfo = m_structInfoByKey[key];
                string oldVal = "";
                // Writes only when the old value decodes, differs from the new text and the new
                // text encodes; val must not be null.
                if (GetValue(arr, structInfo, 0, ref oldVal) && oldVal != val.ToString() && SetValue(ref arr, structInfo, 0, val.ToString()))
                {
                    // SetValue may return a new, resized buffer, so it is written back under the
                    // same key.
                    m_valueByTarget[v.Key] = arr;
                    IsValueChanged = true;
                }
            }
        }

        /// <summary>
        /// Binds an editor by its id when its key names a known field. The key falls back to
        /// GetKey, and editors already bound by that id are ignored. The base class registration
        /// runs first in every case.
        /// </summary>
        public override void RegisterControl(IDynControl iDynControl, string attributeName, string key)
        {
            base.RegisterControl(iDynControl, attributeName, key);

            if (iDynControl == null)
                return;

            if (string.IsNullOrEmpty(key))
                key = GetKey(iDynControl);

            if (m_registeredControlsByID.ContainsKey(iDynControl.Info.ID))
                return;

            if (!m_structInfoByKey.ContainsKey(key))
                return;

            lock (m_lock)
            {
                m_registeredControlsByID.AddOrUpdate(iDynControl.Info.ID, iDynControl, (oldKey, oldValue) => { return iDynControl; });
            }
        }

        /// <summary>
        /// Removes the id binding; the base class handles its own maps.
        /// </summary>
        public override void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.DeregisterControl(iDynControl, attibuteName, key);

            m_registeredControlsByID.TryRemove(iDynControl.Info.ID, out var removed);
        }

        /// <summary>
        /// Fills all editors once the load has completed.
        /// </summary>
        protected override void OnValuesLoaded()
        {
            SetValueToRegisteredControls();
        }

        /// <summary>
        /// Pushes buffer values into editors, then into attribute targets. In row mode, the row
        /// count is the smallest item count over all targets, so each shown row exists on every
        /// target. With no rows, the row list and row editors are skipped, but layout is resumed
        /// and the attributes are still filled.
        /// </summary>
        private void SetValueToRegisteredControls()
        {
            // Holds the lock so a save cannot change buffers while they are decoded.
            lock (m_lock)
            {
                if (m_createControls && m_itemLen > 0)
                {
                    SuspendLayout();

                    var maxLength = new Int32ValueContainer();

                    foreach (var v in m_valueByTarget)
                    {
                        // Integer division drops a trailing partial row; for example, 50 bytes
                        // with m_itemLen 12 gives 4 rows.
                        maxLength.Value = v.Value.Length / m_itemLen;

                    }
                    // When targets differ in row count, the smallest is used.
                    m_itemsCount = maxLength.MultipleValue ? maxLength.ValueMin : maxLength.Value;

                    if (m_itemsCount > 0)
                    {

                    // Builds a value map for row numbers 1..m_itemsCount; it is handed to every
                    // 'valuemap' attribute registered under "ValmapIPF".
                    var valueMap = new ValueMapCreator();

                    valueMap.AddRange(m_itemsCount, 1);

                    if (m_registredAttibutesByKey.TryGetValue("ValmapIPF", out var ipfAttrList))
                    {
                        foreach (var a in ipfAttrList)
                        {
                            if (a.AttributeName == "valuemap")
                            {
                                a.TargetIDynControl.SetAttribute(a.AttributeName, valueMap.Create(1));
                            }
                        }
                    }

                    for (var rowIndex = 1; rowIndex <= m_itemsCount; rowIndex++)
                    {
                        var rowIndexKey = rowIndex.ToString();

                        if (!string.IsNullOrEmpty(m_rowIndexControl))
                        {
                            // GetSlave resolves the row-number editor by its "row.name" key; it is
                            // given its row number as text.
                            GetSlave(rowIndexKey + "." + m_rowIndexControl).ValueString = rowIndexKey;
                        }

                        foreach (var ct in m_registeredControlsByKey)
                        {
                            var keys = ct.Key.Split('.');
                            // Keys must be exactly "row.cid" for the current row, and the
                            // row-number editor is excluded.
                            if (keys.Length != 2 || keys[0] != rowIndexKey || keys[1] == m_rowIndexControl)
                                continue;

                            if (!m_structInfoByKey.TryGetValue(keys[1], out var structInfo))
                                continue;

                            var siStartOffset = (GuardedConvert.ToInt32(keys[0]) - 1) * m_itemLen;

                            SetValueToControl(structInfo, siStartOffset, ct.Value);
                        }
                    }
                    }
                    // Runs even with zero rows, so every SuspendLayout above is balanced.
                    ResumeLayout();
                }
                else
                {
                    foreach (var v in m_registeredControlsByID)
                    {
                        var iDynControl = v.Value;
                        if (iDynControl == null)
                            continue;
                        if (!m_structInfoByKey.TryGetValue(GetKey(iDynControl), out var structInfo))
                            continue;

                        SetValueToControl(structInfo, 0, v.Value);
                    }
                }

                // Attribute bindings are processed in both modes. A key that is not a field goes
                // through Get, and a field key is decoded per target and merged.
                foreach (var v in m_registredAttibutesByKey)
                {
                    if (!m_structInfoByKey.ContainsKey(v.Key))
                    {
                        // Get returns null for keys that are not fields unless they carry the
                        // "ismultiple:" prefix and name a field. Only those attributes receive a
                        // value here, "True" or "False".
                        var val = Get(v.Key);
                        if (val != null)
                        {
                            foreach (var a in v.Value)
                            {
                                a.TargetIDynControl.SetAttribute(a.AttributeName, val as string);
                            }
                        }

                        continue;
                    }

                    var structInfo = m_structInfoByKey[v.Key];
                    foreach (var a in v.Value)
                    {
                        var reti = a.TargetIDynControl;
                        if (reti == null)
                            continue;

                        ValueMapCreator valueMap = null;
                        StringValueContainer sVal = null;
                        foreach (var arr in m_valueByTarget)
                        {
                            var val = arr.Value;
                            if (val == null || val.Length == 0) continue;
                            string valS = "";
                            if (!GetValue(val, structInfo, 0, ref valS)) continue;

                            // A field whose text parses as a value map contributes its entries to
                            // one combined map. Plain text is collected to check whether all
                            // targets agree.
                            var map = ValueMapCreator.ParseValueMap(valS);
                            if (map.Count > 0)
                            {
                                if (valueMap == null)
                                    valueMap = new ValueMapCreator();
                                foreach (var m in map)
                                {
                                    // Entries are added as (value, key), the opposite order of the
                                    // parsed map.
                                    valueMap.Add(m.Value, m.Key);
                                }
                            }
                            else
                            {
                                if (sVal == null)
                                    sVal = new StringValueContainer();

                                sVal.Value = valS;
                            }
                        }

                        if (valueMap != null)
                        {
                            // When any target yielded map entries, the map takes precedence over
                            // plain text and is created with the target count.
                            reti.SetAttribute(a.AttributeName, valueMap.Create(m_valueByTarget.Count));
                        }
                        else if (sVal != null && !sVal.MultipleValue)
                        {
                            // Plain text is applied only when the container reports that all
                            // targets agree; otherwise the attribute keeps its previous value.
                            reti.SetAttribute(a.AttributeName, sVal.Value);
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Shows one field in an editor. A value shared by every readable buffer is set as its
        /// text; on the first disagreement the editor is marked as multiple and its text is not
        /// updated further. If no buffer decodes, the editor is untouched.
        /// </summary>
        protected void SetValueToControl(StructInfo structInfo, int siStartOffset, IDynControl idc)
        {
            string fnVal = null;
            foreach (var v in m_valueByTarget)
            {
                var arr = v.Value;
                if (arr == null || arr.Length == 0) continue;
                string val = "";
                if (!GetValue(arr, structInfo, siStartOffset, ref val)) continue;

                if (fnVal is null)
                {
                    fnVal = val;
                }
                else if (fnVal != val)
                {
                    idc.MultipleValue = true;
                    fnVal = null;
                    break;
                }

                if (fnVal != null)
                {
                    idc.ValueString = fnVal;
                }
            }
        }

        /// <summary>
        /// Marks this control dirty when an editor changes, except during loading, when the values
        /// are being filled in from the device.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            base.OnValueChanged(iDynControl);

            if (State == ControlState.Loading)
                return;

            IsValueChanged = true;
        }


        /// <summary>
        /// Encodes val per the field's type and writes it into arr at the field's start plus
        /// siStartOffset. It returns false when the field end passes the buffer, the text is empty
        /// or cannot be parsed, or the type gives no bytes. Variable-length fields may replace arr
        /// with a resized copy.
        /// </summary>
        protected bool SetValue(ref byte[] arr, StructInfo structInfo, int siStartOffset, string val)
        {
            // For row 2 of 12-byte rows, a field at Ibyte 4 with Lbyte 2 needs a buffer of at
            // least 4 + 2 + 12 = 18 bytes.
            var fkt = structInfo.Ibyte + structInfo.Lbyte + siStartOffset;
            if (fkt > arr.Length)
                return false;

            byte[] addArr = null;

            switch (structInfo.DataType)
            {
                // Only "true" or "True" gives 1; any other text, including null, gives 0.
                case DataType.BOOL:
                    addArr = new byte[structInfo.Lbyte];
                    if (val == "true" || val == "True")
                        addArr[0] = 1;
                    else
                        addArr[0] = 0;
                    break;
                case DataType.SINT8:
                    {
                        if (val == null || val.Length == 0)
                            return false;

                        addArr = new byte[structInfo.Lbyte];
                        try
                        {
                            addArr[0] = (byte)Convert.ToSByte(val);
                        }
                        catch { return false; }
                        break;
                    }
                case DataType.UINT8:
                    if (val == null || val.Length == 0)
                        return false;

                    addArr = new byte[structInfo.Lbyte];
                    try
                    {

                        addArr[0] = Convert.ToByte(val);
                    }
                    catch { return false; }
                    break;
                case DataType.SINT16:
                    if (val == null || val.Length == 0)
                        return false;
                    try
                    {
                        // Multi-byte integers are encoded by ConvertArray; out-of-range or
                        // non-numeric text is caught and reported as false.
                        addArr = ConvertArray.ToInt16Arr(Convert.ToInt16(val));
                    }
                    catch { return false; }
                    break;
                case DataType.UINT16:
                    if (val == null || val.Length == 0)
                        return false;
                    try
                    {
                        addArr = ConvertArray.ToUInt16Arr(Convert.ToUInt16(val));
                    }
                    catch { return false; }
                    break;
                case DataType.SINT32:
                    if (val == null || val.Length == 0)
                        return false;
                    try
                    {
                        addArr = ConvertArray.ToInt32Arr(Convert.ToInt32(val));
                    }
                    catch { return false; }
                    break;
                case DataType.UINT32:
                    if (val == null || val.Length == 0)
                        return false;
                    try
                    {
                        addArr = ConvertArray.ToUInt32Arr(Convert.ToUInt32(val));
                    }
                    catch { return false; }
                    break;
                case DataType.DEG32:
                    if (val == null || val.Length == 0)
                        return false;
                    try
                    {
                        // Degrees are scaled to a full 32-bit turn; 90 gives 90 * 2^32 / 360 =
                        // 1073741824.
                        addArr = ConvertArray.ToUInt32Arr((uint)(Convert.ToDouble(val) * (Math.Pow(2, 32) / 360)));
                    }
                    catch { return false; }
                    break;
                case DataType.UINT64:
                    if (val == null || val.Length == 0)
                        return false;
                    try
                    {
                        addArr = ConvertArray.ToUInt64Arr(Convert.ToUInt64(val));
                    }
                    catch { return false; }
                    break;
                case DataType.STR:
                    {
                        // Text is stored as UTF-8 with one terminating zero byte added.
                        addArr = Encoding.Convert(Encoding.Unicode, Encoding.UTF8, Encoding.Unicode.GetBytes(val));
                        Array.Resize<byte>(ref addArr, addArr.Length + 1);
                        break;
                    }
                case DataType.STRUNICODE:
                    {
                        // Text is stored as big-endian UTF-16 with a two-byte zero terminator.
                        addArr = Encoding.Convert(Encoding.Unicode, Encoding.BigEndianUnicode, Encoding.Unicode.GetBytes(val));
                        Array.Resize<byte>(ref addArr, addArr.Length + 2);
                        break;
                    }
                case DataType.IPADDRESS:
                    // The four address bytes get one extra zero byte appended.
                    addArr = ConvertArray.ToUInt32Arr(NetUtil.GetIpAddressInt(val));
                    Array.Resize<byte>(ref addArr, addArr.Length + 1);
                    break;
                case DataType.RGB:
                    // Accepts six hex digits, or eight of which the first two are dropped;
                    // "FF112233" stores the three bytes of "112233".
                    if (val == null || val.Length < 6)
                        return false;
                    if (val.Length == 6)
                        addArr = Ut.ParseAsciiHexToByteArr(val);
                    else if (val.Length == 8)
                        addArr = Ut.ParseAsciiHexToByteArr(val.Substring(2));
                    else
                        return false;
                    break;
                case DataType.KeyValueArrayParser:
                    {
                        var p = structInfo.Parser;
                        // Items are '|'-separated integers, and empty entries are skipped. The
                        // count goes into the header and each key goes into the start of its item
                        // slot; other item bytes stay zero.
                        var items = val.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                        addArr = new byte[p.headerSize + (items.Length * p.itemHeaderSize)];
                        p.Write(addArr, 0, p.countBytes, items.Length);
                        var ofs = p.headerSize;
                        foreach (var item in items)
                        {
                            p.Write(addArr, ofs, p.itemKeySize, Convert.ToInt32(item));
                            ofs += p.itemHeaderSize;
                        }
                        break;
                    }
                default:
                    break;
            }

            // Types with no encoder here, and empty encodings, fail the write.
            if (addArr == null || addArr.Length == 0) return false;

            // a is the field start inside this row, and b is the field's current length in the
            // buffer.
            var a = StartPos(arr, structInfo) + siStartOffset;
            var b = StructItemLength(arr, a, structInfo);

            var c = b;
            // For strings with Lbyte -1, the old length is taken from GetStringSub and the new
            // length is the encoded length.
            if (structInfo.DataType == DataType.STR && structInfo.Lbyte == -1)
            {
                var newStrB = ConvertArray.GetStringSub(arr, a);
                if (newStrB != null)
                    b = newStrB.Length;
                c = addArr.Length;
            }

            // Variable-length fields whose size changes shift the rest of the buffer. Replacing a
            // 3-byte string at a = 4 in a 10-byte buffer with a 5-byte one gives 12 bytes: 4 bytes
            // are copied unchanged, and bytes 7..9 move to 9..11.
            if (structInfo.Lbyte <= 0 && addArr.Length != b)
            {
                c = addArr.Length;
                var t = new byte[arr.Length + c - b];

                if (a > 0)
                {
                    Array.Copy(arr, t, a);
                }
                Array.Copy(arr, a + b, t, a + c, arr.Length - a - b);
                arr = t;
            }

            // Copies c bytes of addArr into arr at a, with the field's bit offset and bit length,
            // so bit fields keep neighbouring bits.
            ConvertArray.SetSub(ref arr, addArr, a, c, structInfo.Ibit, structInfo.Lbit, 0, c);
            return true;
        }

        protected bool GetDeviceIDVideoLine(string id, out string deviceURL, out int videoLine)
        {
            deviceURL = "";
            videoLine = -1;

            if (id.IndexOf("[") != -1)
            {
                var startVl = id.IndexOf("[") + 1;
                var lVl = id.IndexOf("]") - startVl;
                if (!int.TryParse(id.Substring(startVl, lVl), out videoLine))
                {
                    return false;
                }

                deviceURL = id.Substring(0, id.IndexOf("["));
            }
            else
            {
                deviceURL = id;
            }

            return true;
        }



        /// <summary>
        /// Finds the device, and in video-input mode the camera, for a buffer key in m_target. It
        /// matches a camera by device id and camera id equal to the bracketed number. It returns
        /// false when nothing matches.
        /// </summary>
        protected bool GetDeviceAndCamera(string id, ref IDevice device, ref Camera camera)
        {
            camera = null;

            var vl = -1;

            // The parse result is not checked; an unparsable key keeps line -1 and then matches no
            // camera.
            GetDeviceIDVideoLine(id, out var targetID, out vl);

            id = targetID;

            if (TargetMode == TargetMode.VideoInputs)
            {
                foreach (var c in m_target.Cameras)
                {
                    if (c.Device.URL.ID == id && c.ID == vl)
                    {
                        device = c.Device;
                        camera = (Camera)c;
                        return true;
                    }
                }
            }
            else
            {
                foreach (var d in m_target.Devices)
                {
                    if (d.URL.ID == id)
                    {
                        device = d;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Decodes one field at its start plus siStartOffset into text. It returns false when Ibyte
        /// + Lbyte exceeds the buffer or the extracted bytes are null or empty; otherwise val is
        /// set according to the field's type.
        /// </summary>
        protected virtual bool GetValue(byte[] arr, StructInfo structInfo, int siStartOffset, ref string val)
        {
            var startPos = StartPos(arr, structInfo) + siStartOffset;
            var siLbyte = StructItemLength(arr, startPos, structInfo);
            var length = structInfo.Ibyte + structInfo.Lbyte;
            if (length > arr.Length)
                return false;

            byte[] ba = null;
            // Strings with Lbyte -1 are read up to their terminator by GetStringSub; all other
            // fields are sliced by start, length and bit range.
            if (structInfo.DataType == DataType.STR && structInfo.Lbyte == -1)
            {
                ba = ConvertArray.GetStringSub(arr, startPos);
            }
            else
            {
                ba = ConvertArray.GetSub(arr, startPos, siLbyte, structInfo.Ibit, structInfo.Lbit);
            }

            if (ba == null || ba.Length == 0)
                return false;

            switch (structInfo.DataType)
            {
                case DataType.BOOL:
                    val = ConvertArray.ToBool(ba, 0).ToString();
                    break;
                case DataType.SINT8:
                    val = ba[0].ToString();
                    break;
                case DataType.UINT8:
                    val = ba[0].ToString();
                    break;
                case DataType.SINT16:
                    val = ConvertArray.ToInt16(ba, 0).ToString();
                    break;
                case DataType.UINT16:
                    val = ConvertArray.ToUInt16(ba, 0).ToString();
                    break;
                case DataType.SINT32:
                    val = ConvertArray.ToInt32(ba, 0).ToString();
                    break;
                case DataType.UINT32:
                    val = ConvertArray.ToUInt32(ba, 0).ToString();
                    break;
                case DataType.DEG32:
                    // The inverse of the write scaling, printed with one decimal; 1073741824 reads
                    // back as "90.0".
                    val = (ConvertArray.ToUInt32(ba, 0) / (Math.Pow(2, 32) / 360)).ToString("F1");
                    break;
                case DataType.UINT64:
                    val = ConvertArray.ToUInt64(ba, 0).ToString();
                    break;
                case DataType.STR:
                    val = Encoding.ASCII.GetString(ba);
                    break;
                case DataType.STRUNICODE:
                    // A trailing two-byte zero terminator is dropped before decoding.
                    int skip = ba.Length;
                    if (ba[skip - 2] == 0 && ba[skip - 1] == 0)
                        skip -= 2;
                    val = Encoding.BigEndianUnicode.GetString(ba, 0, skip);
                    break;
                case DataType.IPADDRESS:
                    val = NetUtil.GetIpAddressString(ConvertArray.ToUInt32(ba, 0));
                    break;
                case DataType.RGB:
                    // The stored bytes are printed as hex with "FF" in front, the eight-digit form
                    // that SetValue accepts.
                    val = "FF" + ConvertArray.ToBinAscii(ba);

                    break;
                case DataType.KeyValueArrayParser:
                    var p = structInfo.Parser;
                    // A count larger than the bytes hold is cut to the number of whole items that
                    // fit after the header.
                    var c = p.GetCount(ba, 0);
                    if (c * p.itemHeaderSize + p.headerSize > ba.Length)
                    {
                        c = (ba.Length - p.headerSize) / p.itemHeaderSize;
                    }
                    var items = new ushort[c];
                    for (var n = 0; n < c; n++)
                    {
                        items[n] = (ushort)p.GetItemKey(ba, p.headerSize + (p.itemHeaderSize * n));
                    }
                    // Keys are joined with '|', the same form SetValue splits.
                    val = string.Join("|", items);
                    break;
                default:
                    break;
            }

            return true;
        }

        /// <summary>
        /// A field without Previous starts at Ibyte. A chained field starts after the end of its
        /// predecessor, with its own Ibyte added as a gap; for example, if a starts at 2 with
        /// length 2, then b with prev a and Ibyte 0 starts at 4.
        /// </summary>
        private int StartPos(byte[] arr, StructInfo si)
        {
            if (si.Previous == null)
                return si.Ibyte;

            var p = StartPos(arr, si.Previous);
            return p + StructItemLength(arr, p, si.Previous) + si.Ibyte;

        }

        /// <summary>
        /// Any non-zero Lbyte, including -1, is returned as is. For Lbyte 0 the length is measured
        /// in the buffer from pos.
        /// </summary>
        private int StructItemLength(byte[] arr, int pos, StructInfo si)
        {
            if (si.Lbyte != 0)
                return si.Lbyte;
            var pos1 = pos;
            if (si.DataType == DataType.STR)
            {
                // Scans to the first zero byte and counts it, so "ab" followed by a zero has
                // length 3. Without a terminator, the scan stops at the last byte.
                for (; pos < arr.Length - 1; pos++)
                {
                    if (arr[pos] == 0)
                        break;
                }
                pos++;
            }
            else if (si.DataType == DataType.STRUNICODE)
            {
                // Scans two bytes at a time for a 00 00 pair, and the pair is counted in the
                // length.
                for (; pos < arr.Length - 3; pos += 2)
                {
                    if (arr[pos] == 0 && arr[pos + 1] == 0)
                        break;
                }
                pos += 2;
            }
            else if (si.DataType == DataType.KeyValueArrayParser)
            {
                // The length is header plus the count read at pos times the item size.
                return si.Parser.GetCount(arr, pos) * si.Parser.itemHeaderSize + si.Parser.headerSize;
            }

            // For other types with Lbyte 0, no bytes are scanned and the length is 0.
            return (pos - pos1);
        }

        /// <summary>
        /// Converts a received value to bytes according to m_valdt: 1 byte for 0 and 1, 2 bytes for
        /// 2, and 4 bytes for 4 and 8. Any conversion exception returns false, and AddValue then
        /// drops the value.
        /// </summary>
        protected bool ConvertObjectToByteArray(object val, ref byte[] valArr)
        {
            try
            {
                switch (m_valdt)
                {
                    case 0:// bool
                        valArr = new byte[1];
                        if (Convert.ToBoolean(val))
                        {
                            valArr[0] = 1;
                        }
                        else
                        {
                            valArr[0] = 0;
                        }
                        break;
                    case 1:// uint8
                        valArr = new byte[1];
                        valArr[0] = Convert.ToByte(val);
                        break;
                    case 2:// int16
                        valArr = new byte[2];
                        ConvertArray.FromUInt16(ref valArr, 0, Convert.ToUInt16(val));
                        break;
                    case 4:// int32
                    case 8:// uint32
                        valArr = new byte[4];
                        ConvertArray.FromUInt32(ref valArr, 0, Convert.ToUInt32(val));
                        break;
                    default:
                        // Other formats must already be byte arrays; any other type fails the cast
                        // and returns false.
                        valArr = (byte[])val;
                        break;
                }
            }
            catch (Exception)
            {
                return false;

            }

            return true;
        }

        /// <summary>
        /// Converts a buffer back to the object form used for sending. Types 0 and 1 read the first
        /// byte, 2 reads an Int16 and 4 and 8 read an Int32; the buffer must be non-empty, as
        /// SaveValues ensures.
        /// </summary>
        protected object ConvertByteArrayToObject(byte[] val)
        {
            switch (m_valdt)
            {
                case 0:
                    if (val[0] == 1)
                        return true;
                    else
                        return false;
                case 1:
                    return val[0];
                case 2:
                    return ConvertArray.ToInt16(val, 0);
                case 4:
                case 8:
                    return ConvertArray.ToInt32(val, 0);
                default:
                    return val;
            }
        }

        /// <summary>
        /// Layout of one field, as parsed from 'structinfo'.
        /// </summary>
        protected class StructInfo
        {
            public string CID = "";
            public DataType DataType;
            /// <summary>
            /// Field this one follows in the buffer; StartPos walks this chain recursively.
            /// </summary>
            public StructInfo Previous;

            /// <summary>
            /// Byte offset of the field, or the gap after Previous when Previous is set.
            /// </summary>
            public int Ibyte = 0;
            /// <summary>
            /// Byte length: positive means fixed, 0 means measured in the buffer, and -1 for ascii
            /// means read to the terminator.
            /// </summary>
            public int Lbyte = 0;
            /// <summary>
            /// Bit offset and bit length passed to ConvertArray.GetSub and SetSub.
            /// </summary>
            public int Ibit = 0;
            public int Lbit = 0;
            /// <summary>
            /// Set only for "list..." types; it supplies the header, count and item sizes.
            /// </summary>
            public KeyValueArrayParser Parser;
        }
    }
}
