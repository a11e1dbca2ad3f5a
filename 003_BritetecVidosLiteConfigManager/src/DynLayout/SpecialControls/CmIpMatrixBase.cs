/*
 * Provides an information-message layout control, in Windows Forms and web variants, and a base
 * manager for decoder and keyboard matrix pages that talk to one device over RCP+. For the message
 * control, layout attributes arrive through SetAttribute and are stored on the concrete control's
 * TmpImi item, which LoadValues then initializes. For the matrix pages, LoadValues with an opcode
 * list picks the single target device and issues one read per request. Each answer comes back
 * through AddValue, which decodes it by opcode into the shared ValueCollection, and OnValuesLoaded
 * then hands over to InitGUI or OnValuesReceived in a derived class. The other LoadValues overload
 * and SaveValues act only after that first load has set m_device, and Reset empties the collection
 * before each fresh load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Layout = Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Display a info message box wiht an icon.
    /// </summary>
    public class InfoMessageBase<T> : DynControl<object> where T : class, IInfoMessageControl, new()
    {
        /// <summary>
        /// Cached registration record, built on first use by GetClassInfo. Because the field sits
        /// in a generic class, each closed type, such as the base of FormsInfoMessage and the base
        /// of WebInfoMessage, keeps its own copy.
        /// </summary>
        static ClassInfo m_classInfo;

        public T DControl
        {
            get
            {
                // Yields null when the control assigned by a derived constructor is not a T;
                // LoadValues guards for that with a null-conditional call.
                return m_control as T;
            }
        }

        public override ClassInfo ClassInfo
        {
            get
            {
                return GetClassInfo();
            }
        }

        /// <summary>
        /// Layout factory for the desktop renderer; it always builds a FormsInfoMessage, whatever T
        /// is.
        /// </summary>
        public static IDynControl CreateDynControl(Layout.Attributes a)
        {
            return new FormsInfoMessage();
        }
        /// <summary>
        /// Layout factory for the web renderer; it always builds a WebInfoMessage, whatever T is.
        /// </summary>
        public static IDynControl CreateWebDynControl(Layout.Attributes a)
        {
            return new WebInfoMessage();
        }

        public static ClassInfo GetClassInfo()
        {
            // Builds the record once, and later calls return the same instance. Both factories are
            // registered under the one layout name, so the renderer can pick the desktop or the
            // web variant.
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("infomessage");
                m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
                m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(CreateWebDynControl);
            }
            return m_classInfo;
        }


        public override void SetAttribute(string key, string val)
        {
            // The base class sees every key first. Then the caption, message and icon keys are
            // copied onto the control's item, and any other key stops here.
            base.SetAttribute(key, val);

            if (key == "caption")
            {
                DControl.TmpImi.Caption = val;
                return;
            }
            if (key == "message")
            {
                DControl.TmpImi.Message = val;
                return;
            }
            if (key != "icon")
            {
                return;
            }
            // Icon names are matched exactly as lower-case words. For example "help" sets
            // InfoMessageIcon.Help and "notsecure" sets InfoMessageIcon.SecureConnection. An
            // unrecognized name leaves the icon as it was.
            if (val.CompareTo("error") == 0)
            {
                DControl.TmpImi.Icon = InfoMessageIcon.Error;
                return;
            }
            if (val.CompareTo("exclamation") == 0)
            {
                DControl.TmpImi.Icon = InfoMessageIcon.Exclamation;
                return;
            }
            if (val.CompareTo("help") == 0)
            {
                DControl.TmpImi.Icon = InfoMessageIcon.Help;
                return;
            }
            if (val.CompareTo("wrench") == 0)
            {
                DControl.TmpImi.Icon = InfoMessageIcon.Wrench;
                return;
            }
            if (val.CompareTo("notsecure") == 0)
            {
                DControl.TmpImi.Icon = InfoMessageIcon.SecureConnection;
                return;
            }
        }
        public override void LoadValues()
        {
            // The control is initialized from the item filled by SetAttribute. The value-received
            // event is then raised, so the layout counts this control as loaded even though
            // nothing is read from a device.
            DControl?.Init();
            SendEventValueReceived();
        }

        public override void SaveValues()
        {
            // Nothing is written; the saved event is raised so that a save cycle can still
            // complete for this control.
            SendEventValueSaved();
        }

        public InfoMessageBase()
        {
            // Stretches the message horizontally across its row.
            AlignStyle = DynAlignStyles.HFill;

            // display this special controll even with preview
            DisableCondition &= ~Controls.DynLayout.Util.DisableConditionEnum.Preview;
        }
    }
    public class FormsInfoMessage : InfoMessageBase<FormsInfoMessageControl>
    {
        public FormsInfoMessage()
        {
            // Each variant supplies its concrete control, passing this instance as the owner;
            // DControl casts it back to the type given as T.
            m_control = new FormsInfoMessageControl(this);
        }
    }

    public class WebInfoMessage : InfoMessageBase<WebInfoMessageControl>
    {
        public WebInfoMessage()
        {
            m_control = new WebInfoMessageControl(this);
        }
    }

    public class InfoMessageItem
    {
        // informations of the info message
        public string Caption
        {
            get
            {
                return m_caption;
            }
            set
            {
                m_caption = value;
            }
        }
        public string Message
        {
            get
            {
                return m_message;
            }
            set
            {
                // Only a real change invalidates the attached control, if any, so that it
                // repaints. The invalidation happens before the new text is stored. Setting
                // Message never raises changed; only Update does.
                if (value != m_message)
                {
                    m_targetcontrol?.Invalidate();
                }

                m_message = value;
            }
        }

        public InfoMessageIcon Icon
        {
            get
            {
                return m_icon;
            }
            set
            {
                m_icon = value;
            }
        }

        public string ButtonText
        {
            get
            {
                return m_buttonText;
            }
            set
            {
                m_buttonText = value;
            }
        }
        public Action ButtonAction { get; set; }

        public string ConfigXML    // xml-string with more infomessage-parameter 
        {
            get
            {
                return m_configXML;
            }
            set
            {
                m_configXML = value;
            }
        }

        // private variables:
        string m_message = "";
        string m_caption = "";
        InfoMessageIcon m_icon;
        /// <summary>
        /// Control repainted by the Message setter. While it is null, setting Message only stores
        /// the text.
        /// </summary>
        internal System.Windows.Forms.Control m_targetcontrol;
        string m_buttonText = "";
        string m_configXML = "";

        /// <summary>
        /// Raised once per Update call, after all three fields are set.
        /// </summary>
        public event Action changed;

        public InfoMessageItem()
        {
        }
        public InfoMessageItem(string caption, string message, InfoMessageIcon icon)
        {
            // No handler can be attached yet during construction, so changed does not fire here.
            Update(caption, message, icon);
        }

        // update informations of the info message
        public void Update(string caption, string message, InfoMessageIcon icon)
        {
            // Assigns through the properties, so a changed message still invalidates the target
            // control. Listeners are then notified once for the whole update.
            Caption = caption;
            Message = message;
            Icon = icon;
            changed?.Invoke();
        }
    }

    public class CmIpMatrixBase : DynControlManager<object>
    {
        /// <summary>
        /// Number of video outputs of the target decoder. LoadValues sets 2 or 4 by device type;
        /// any other type keeps the current value, which starts at 2.
        /// </summary>
        public int MaxVideoOutputCount { get; private set; } = 2;

        /// <summary>
        /// Control IDs used by derived pages. The new modifiers hide the same-named class and IP
        /// constant of the base manager.
        /// </summary>
        public new class CIDs
        {
            public new const string IP = "IP";
            public const string Screens = "Screens";
            public const string MonitorStartkey = "MonitorStartkey";
            public const string MonitorMaxNumber = "MonitorMaxNumber";
            public const string MapKey = "MapKey";
            public const string URL = "URL";
            public const string Name = "Name";
            public const string DeviceID = "DeviceID";
            public const string Type = "Type";
            public const string CTN = "CTN";
            public const string Line = "Line";
            public const string Coder = "Coder";
            public const string Preset = "Preset";
            public const string Protocol = "Protocol";
            public const string Multicast = "Multicast";
            public const string Cameras = "Cameras";
            public const string Duration = "Duration";
            public const string Info = "Info";
            public const string Display = "Display";
            public const string Layout = "Layout";
            public const string Monitor = "Monitor";
            public const string MonSrcIsSequence = "MonSrcIsSequence";
            public const string CameraOrSequence = "CameraOrSequence";
            public const string Key = "Key";
            public const string Add = "Add";
            public const string Remove = "Remove";
            public const string Edit = "Edit";
            public const string EditCameras = "EditCameras";
            public const string ShowTextOverlays = "ShowTextOverlays";
            public const string SetMaster = "SetMaster";
        }

        protected static string tr(string text)
        {
            // Looks the text up in the CmIpMatrixBase translation context, so every derived page
            // shares one set of strings.
            return Translator.Translate("CmIpMatrixBase", text);
        }

        /// <summary>
        /// The single device that all reads and writes go to. It is set only by LoadValues with an
        /// opcode list.
        /// </summary>
        protected IDevice m_device;
        /// <summary>
        /// Decoded answers from the device, filled by AddValue and emptied by Reset.
        /// </summary>
        protected ValueCollection m_valueCollection = new ValueCollection();
        /// <summary>
        /// When set before a save, OnValuesSaved reloads the resource view once and clears the
        /// flag.
        /// </summary>
        protected bool m_reloadResourceView = false;
        /// <summary>
        /// Chooses the branch taken in OnValuesLoaded: true calls InitGUI, false calls
        /// OnValuesReceived.
        /// </summary>
        protected bool m_receiveValuesDone = true;
        protected ChangedControlsCollection m_changedControls = new ChangedControlsCollection();
        protected bool m_guiInitialized = false;

        public CmIpMatrixBase()
        {
            m_control = new object();
        }

        protected void LoadValues(List<KeyValuePair<Britetec.RcpPlus.OpCode, UInt16>> commands)
        {
            // Loading needs exactly one selected device. With none or several, the method returns
            // before Reset, so earlier values stay.
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null ||
                Info.IDynParentControl.IResourceView.Targets.Devices.Count() != 1)
            {
                return;
            }
            // Clears earlier answers first, because AddValue adds to dictionaries keyed by
            // descriptor, and Dictionary.Add throws ArgumentException on a key already present.
            Reset();

            BeginLoad(0);
            m_device = Info.IDynParentControl.IResourceView.Targets.Devices.First();

            if (null == m_device)
            {
                return;
            }

            // For example, a Decoder2M target gives 4 outputs and a Decoder1 target gives 2.
            switch (m_device.Type)
            {
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.Decoder1:
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.Decoder1M:
                    MaxVideoOutputCount = 2;
                    break;
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.Decoder2:
                case Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.Decoder2M:
                    MaxVideoOutputCount = 4;
                    break;
                default:
                    break;
            }

            foreach (var command in commands)
            {
                // m_requestCount is raised once for each read issued between BeginLoad and
                // EndLoad.
                m_requestCount++;
                m_device.ReadDeviceValue(command.Key, command.Value, GetValueOptions());
            }

            EndLoad();
        }
        protected void LoadValues(List<RWValueContainer> values)
        {
            // Runs only after the opcode-list overload has found a device. It then takes the first
            // target device again.
            if (m_device == null)
            {
                return;
            }
            BeginLoad(0);
            m_device = Info.IDynParentControl.IResourceView.Targets.Devices.First();

            foreach (var container in values)
            {
                m_requestCount++;
                // Passes each container's value and data type along with its opcode and
                // descriptor.
                m_device.ReadDeviceValue(container.OpCode, container.NumDesc, container.Value, container.DataType, GetValueOptions());
            }
            EndLoad();
        }

        protected void SaveValues(List<RWValueContainer> values)
        {
            // Needs the device found by an earlier load. Each container's value is written to its
            // opcode and descriptor, and m_requestCount counts the writes.
            if (m_device == null)
            {
                return;
            }
            BeginSave();
            foreach (var container in values)
            {
                m_requestCount++;
                m_device.WriteDeviceValue(container.OpCode, container.NumDesc, container.Value, GetValueOptions());
            }
            EndSave();
        }

        #region Value location

        public class ValueCollection : ValueCollectionBase
        {
            /// <summary>
            /// Set from KDB_CONFIG_SIZE; GetCoderCountPerScreen divides this total by the screen
            /// count.
            /// </summary>
            public int NumberOfDecoders;
            /// <summary>
            /// Set from KDB_CONFIG_CURRENT_SIZE.
            /// </summary>
            public int LicensedChannelsInDecoderGroup;
            // The local IP-Address of the device
            public RcppDeviceIpAddress DeviceIpAddress;

            // camera layout
            public ConfDecoderGroup DecoderGroup = new ConfDecoderGroup(null);
            public string PasswordCamera = "";

            // KBD-Layout
            public string PasswordKbd = "";
            public ConfKbdConnectParams KbdConnectParams = new ConfKbdConnectParams(null);
            public ConfKbdConfig KbdConfig = new ConfKbdConfig(null);
            public ConfKbdConfigCameraMapping KbdConfigCameraMapping;
            /// <summary>
            /// This dictionary and the three below it are keyed by the numeric descriptor of each
            /// answer.
            /// </summary>
            public Dictionary<int, ConfDecoderLayoutList> DecoderLayoutList = new Dictionary<int, ConfDecoderLayoutList>();
            public Dictionary<int, UInt16> DecoderLayout = new Dictionary<int, UInt16>();
            /// <summary>
            /// Camera and salvo key lists grow by one item with each answer for the same
            /// descriptor.
            /// </summary>
            public Dictionary<int, List<KdbConnectItem>> KbdConnectCamera = new Dictionary<int, List<KdbConnectItem>>();
            public Dictionary<int, List<KdbConnectItem>> KbdConnectSalvo = new Dictionary<int, List<KdbConnectItem>>();

            // reconnect TCP-connection after changes
            public bool Reconnect;


            public void Clear()
            {
                // Restores the state before any answer: fresh empty parse objects, zero counts and
                // emptied dictionaries. DeviceIpAddress and KbdConfigCameraMapping are set to null
                // and stay null until their answers arrive.
                DecoderGroup = new ConfDecoderGroup(null);
                PasswordCamera = "";
                PasswordKbd = "";
                KbdConnectParams = new ConfKbdConnectParams(null);
                KbdConfig = new ConfKbdConfig(null);
                NumberOfDecoders = 0;
                LicensedChannelsInDecoderGroup = 0;
                DecoderLayoutList.Clear();
                DecoderLayout.Clear();
                KbdConnectCamera.Clear();
                KbdConnectSalvo.Clear();
                Reconnect = false;
                DeviceIpAddress = null;
                KbdConfigCameraMapping = null;
            }

            public int GetCoderCountPerScreen(int decoderIndex)
            {
                ConfDecoderGroupItem decoder = null;
                // An index beyond the received decoder list gives a null decoder, which the other
                // overload treats as one screen.
                if (DecoderGroup.Items.Count > decoderIndex)
                {
                    decoder = DecoderGroup.Items[decoderIndex];
                }

                return GetCoderCountPerScreen(decoder);
            }

            public int GetCoderCountPerScreen(ConfDecoderGroupItem decoder)
            {
                // A screen count of zero or less also counts as one, so the division never divides
                // by zero. For example, 8 decoders with a 4-screen item give 2, and with no item
                // give 8.
                var decoders = decoder != null ? decoder.Screens: 1;
                if (decoders <= 0)
                {
                    decoders = 1;
                }
                return NumberOfDecoders / decoders;
            }
        }

        public class RWValueContainer
        {
            /// <summary>
            /// Opcode and numeric descriptor address the value on the device; Value and DataType
            /// are passed through to the read or write call.
            /// </summary>
            public Britetec.RcpPlus.OpCode OpCode;
            public UInt16 NumDesc;
            public RcppDataType DataType = RcppDataType.None;
            public object Value;


            public RWValueContainer(Britetec.RcpPlus.OpCode opCode, UInt16 numDesc)
            {
                OpCode = opCode;
                NumDesc = numDesc;
            }

            public RWValueContainer(Britetec.RcpPlus.OpCode opCode, UInt16 numDesc, object value, RcppDataType dataType = RcppDataType.None)
            {
                OpCode = opCode;
                NumDesc = numDesc;
                Value = value;
                DataType = dataType;
            }
        }

        public class KdbConnectItem
        {
            public UInt16 MonitorKey { get; private set; }
            public UInt16 CameraSalvoKey { get; private set; }
            public KdbConnectItem(Byte[] arr)
            {
                // Only a 4-byte payload is decoded. A null array or any other length leaves both
                // keys at 0.
                if (arr == null || arr.Length != 4)
                {
                    return;
                }

                // The first two bytes give the monitor key and the last two give the camera or
                // salvo key.
                MonitorKey = Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToUInt16(arr, 0);
                CameraSalvoKey = Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToUInt16(arr, 2);
            }
        }

        protected void SetValmapControls(string valueMap)
        {
            // Scans the attributes registered under the ValmapControls key; if that key was never
            // registered, nothing happens.
            List<AttributeInfo> list = null;
            // Every attribute named "valuemap" gets the new map.
            if (m_registredAttibutesByKey.TryGetValue("ValmapControls", out list))
            {
                foreach (var item in list)
                {
                    if (item.AttributeName == "valuemap")
                    {
                        item.TargetIDynControl.SetAttribute(item.AttributeName, valueMap);
                    }
                }
            }
        }

        #endregion


        // rcp+ receive
        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            // Answers without value options are ignored: they are not counted as received, and no
            // receive check runs for them.
            if (vo == null)
            {
                return;
            }

            // The id carries both the opcode and the numeric descriptor; the descriptor keys the
            // per-mapping dictionaries.
            int numDesc = RcpPlusValue.GetRcppNumDescr(id);
            List<KdbConnectItem> kdbConnectList = null;

            switch (RcpPlusValue.GetOpCode(id))
            {
                case OpCodes.KDB_CONFIG_DECODER_GROUP:                      // decoder setup
                    // decoder setup - all variables are read-only
                    m_valueCollection.DecoderGroup = new ConfDecoderGroup((byte[])val);
                    // Each handled opcode raises ReceivedCount by one. CheckReceiveStatus runs
                    // after every answer, including answers with an unhandled opcode, which do not
                    // raise the count.
                    ReceivedCount++;
                    break;
                case OpCodes.KDB_CONFIG_PASSWORD_1:                         // coder-password
                    // A null password becomes an empty string.
                    m_valueCollection.PasswordCamera = val != null ? val.ToString() : "";
                    ReceivedCount++;
                    break;
                case OpCodes.KDB_CONFIG_PASSWORD_2:                         // kbd password
                    m_valueCollection.PasswordKbd = val != null ? val.ToString() : "";
                    ReceivedCount++;
                    break;
                case OpCodes.KDB_CONFIG_KEYBOARD:                           // receive keyboard display layout
                    m_valueCollection.KbdConnectParams = new ConfKbdConnectParams((byte[])val);
                    ReceivedCount++;
                    break;
                case OpCodes.KDB_CONFIG_KEYBOARD_CONNECT:                   // receive parameters found in the second list of standard dialog: kdb-config->layout->keyboard->table-view->settings
                    m_valueCollection.KbdConfig = new ConfKbdConfig((byte[])val);
                    ReceivedCount++;
                    break;
                case OpCodes.KDB_CONFIG_SIZE:
                    m_valueCollection.NumberOfDecoders = GuardedConvert.ToInt32(val);
                    ReceivedCount++;
                    break;
                case OpCodes.KDB_CONFIG_CURRENT_SIZE:
                    m_valueCollection.LicensedChannelsInDecoderGroup = GuardedConvert.ToInt32(val);
                    ReceivedCount++;
                    break;
                case OpCodes.KDB_CONFIG_MAPPING:
                    // A second answer for the same descriptor throws ArgumentException from
                    // Dictionary.Add; Reset before each load removes answers from earlier loads.
                    m_valueCollection.DecoderLayoutList.Add(numDesc, new ConfDecoderLayoutList((byte[])val));
                    ReceivedCount++;
                    break;
                case OpCodes.KDB_CONFIG_MAPPING_SELECT:
                    // Only the first two bytes of the payload are read as the selected layout.
                    m_valueCollection.DecoderLayout.Add(numDesc, ConvertArray.ToUInt16((byte[])val, 0));
                    ReceivedCount++;
                    break;
                case OpCodes.KDB_CONFIG_MAPPING_KEYS_CAMERA: // kbd: camera code
                    kdbConnectList = null;
                    // The first answer for a descriptor creates its list and later answers append
                    // to it, so one descriptor can hold many key pairs.
                    if (!m_valueCollection.KbdConnectCamera.TryGetValue(numDesc, out kdbConnectList))
                    {
                        kdbConnectList = new List<KdbConnectItem>();
                        m_valueCollection.KbdConnectCamera.Add(numDesc, kdbConnectList);
                    }
                    kdbConnectList.Add(new KdbConnectItem((byte[])val));
                    ReceivedCount++;
                    break;
                case OpCodes.KDB_CONFIG_MAPPING_KEYS_SALVO: // kbd: salvo code
                    kdbConnectList = null;
                    if (!m_valueCollection.KbdConnectSalvo.TryGetValue(numDesc, out kdbConnectList))
                    {
                        kdbConnectList = new List<KdbConnectItem>();
                        m_valueCollection.KbdConnectSalvo.Add(numDesc, kdbConnectList);
                    }
                    kdbConnectList.Add(new KdbConnectItem((byte[])val));
                    ReceivedCount++;
                    break;
                case OpCodes.KDB_CONFIG_RECONNECT:
                    // Any positive number turns reconnect on; zero or a negative number turns it
                    // off.
                    m_valueCollection.Reconnect = GuardedConvert.ToInt32(val) > 0;
                    ReceivedCount++;
                    break;
                case OpCodes.KDB_CONFIG_LOCAL_IP_ADDRESS:   // get the local IP-Address of the device
                    m_valueCollection.DeviceIpAddress = new RcppDeviceIpAddress((byte[])val);
                    ReceivedCount++;
                    break;
                case OpCodes.KDB_CONFIG_CAMERA_MAPPING:     // get camera mapping of main keyboard
                    m_valueCollection.KbdConfigCameraMapping = new ConfKbdConfigCameraMapping((byte[])val);
                    ReceivedCount++;
                    break;
                default:
                    break;
            }

            CheckReceiveStatus();
        }

        protected virtual void OnValuesReceived()
        {
        }

        protected virtual void InitGUI()
        {
        }

        protected override void OnValuesLoaded()
        {
            // Zeroes the received count for the next cycle before handing over to a derived class.
            ReceivedCount = 0;
            if (m_receiveValuesDone)
            {
                InitGUI();
                return;
            }
            else
            {
                OnValuesReceived();
            }
        }

        protected override void OnValuesSaved()
        {
            // The flag is cleared first, so each request causes only one reload.
            if (m_reloadResourceView)
            {
                m_reloadResourceView = false;
                ParentControl.Info.IDynParentControl.IResourceView.Reload();
            }
        }

        public override void Reset()
        {
            // Besides the base reset, this empties the collected values and marks the GUI as not
            // initialized.
            base.Reset();
            m_valueCollection.Clear();
            m_guiInitialized = false;
        }

        protected string GetCameraName(ConfKbdConfigCameraStr camera)
        {
            if (camera == null)
            {
                return "";
            }

            // The URL ID of the camera finds its device, and the camera's line selects a camera on
            // that device.
            var url = camera.GetUrl();
            var device = DeviceManager.GetDeviceByUrlID(url.ID);
            var name = GetCameraName(device, (int)camera.Line);

            // When no name is found, or the result is the text "Camera 1", the URL ID is shown
            // instead. For example, an unknown device yields its URL ID.
            if (string.IsNullOrEmpty(name) || name == "Camera 1")
            {
                name = url.ID;
            }

            return name;
        }

        // returns device-name and camera-name
        protected string GetCameraName(IDevice device, int line = 1)
        {
            // Returns an empty string when there is no device.
            if (device == null)
            {
                return "";
            }

            Camera cam;
            // The camera name is added only for a device with more than one camera whose line is
            // found, giving the device name, a slash and the camera name. Otherwise only the
            // device name is returned.
            if (device.Camera.Count > 1 && device.TryGetCamera(line, out cam))
            {
                return device.Name + " / " + cam.Name;
            }
            else
            {
                return device.Name;
            }
        }
    }
}
