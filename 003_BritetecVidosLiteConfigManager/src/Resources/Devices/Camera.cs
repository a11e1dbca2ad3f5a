using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.RcpPlus;
using System.Drawing.Drawing2D;
using System.Threading;
using Enumerators = Garnerex.DormeTra.ConfigManager.Shared.Enumerators;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// One camera channel of a device, addressed by its channel number m_id. Most device properties
    /// pass straight through to the owning device, so m_device must be set before any of them is
    /// read.
    /// </summary>
    public class Camera : ISubDevice, IDeviceBase, Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions.IDevice, System.IDisposable
    {
        private bool m_forcedName = false;
        private int m_id;
        private IDevice m_device;
        /// <summary>
        /// Holds the rule engine for this channel. VcaConfigReset sets it back to null along with
        /// the other cached VCA state.
        /// </summary>
        private Ixdalin.VCAConfiguration m_ruleEngine = null; // only for version 15 and higher

        public byte[] VcaAlarmState;
        public uint NumberOfVcaProfiles;

        ProfileLock m_lock = null;

        /// <summary>
        /// Holds the scheduled VCA loads. VcaConfigReset sets it to null, so users must check for
        /// null before they enqueue.
        /// </summary>
        public ConcurrentQueue<ValueOptions> VcaLoadQueue;

        protected bool m_shutdown;

        public ProfileLock Lock
        {
            // Created on first access and then reused, so every caller shares one ProfileLock per
            // camera. The creation has no locking, so two threads reading this at the same time
            // can each build their own instance.
            get
            {
                if (m_lock == null)
                {
                    m_lock = new ProfileLock(this);
                }
                return m_lock;
            }
        }

        public Ixdalin.VCAConfiguration RuleEngine
        {
            get { return m_ruleEngine; }
            set { m_ruleEngine = value; }
        }
        private string m_name = "";

        // ak uz raz dosla odpoved na vca algoritmus dalsie requesty uz nema zmysel robit
        public SortedDictionary<uint, VCAConfigProfile> Vca = new SortedDictionary<uint, VCAConfigProfile>();
        private string m_vcaAlgorithm = "";

        // this variable stores name of a description map of the last LoadVCAConfig request
        // based on which VCA profile was polled. This is abstration used because BiCOM can not load
        // names with RCP+ (registry is unknown) and the common use of VCA load requests does not
        // keep track of name of a profile map it requested. This variable may be changed in future as well.
        public string VcaProfileNameMap = "";

        public Camera(int id, IDevice device)
        {
            m_id = id;
            m_device = device;
        }

        public Camera(int id, string name, IDevice device)
        {
            m_id = id;
            m_device = device;
            m_name = name;
        }

        #region propertyChanged
        public event Action<IDeviceBase, DBProperty> propertyChanged;
        public event Action<IDeviceBase, DBProperty[]> propertiesChanged;
        #endregion

        public string VCAAlgorithm
        {
            get
            {
                // An empty string means the algorithm has not been resolved yet. Once a non-empty
                // value is cached, the device is never asked again.
                if (m_vcaAlgorithm != "")
                {
                    return m_vcaAlgorithm;
                }

                RcpPlusValue firmwarePropertyAlgorithmName = m_device.GetDeviceValue(0x0804); // vca.algorithm.name (legacy, up to 15.0.0.0059)
                RcpPlusValue firmwarePropertyAlgorithmInfo = m_device.GetDeviceValue(0x0803); // vca.algorithm.info (new since 15.0.0.0059)

                // The algorithm is resolved only when the name value exists. With only the info
                // value present, this returns "unknow" and caches nothing, so the next read asks
                // the device again.
                if (firmwarePropertyAlgorithmName != null)
                {
                    m_vcaAlgorithm = firmwarePropertyAlgorithmName.GetString((ushort)m_id);

                    if( firmwarePropertyAlgorithmInfo != null )
                    {
                        uint info = firmwarePropertyAlgorithmInfo.GetUInt32((ushort)m_id);

                        // in firmware versions between 15.0 less than 15.0.0.1536 "viproc" is valid
                        // for all devices, in other cases we need to check for device type 4th byte (0xFF00)
                        if ((info >> 8 & 0xFF) == 15 || RcppUtil.IsDeviceFirmwareVersion(m_device, ">=", 1536))
                        {
                            // On these devices "viproc" is reported to callers as "motion", so
                            // callers never see "viproc" from here.
                            if (m_vcaAlgorithm == "viproc")
                            {
                                m_vcaAlgorithm = "motion";
                            }
                                
                        }

                    }
                    return m_vcaAlgorithm;                    

                }

                return "unknow";
            }

            set
            {
                RcpPlusValue firmwarePropertyAlgorithmInfo = m_device.GetDeviceValue(0x0803); // vca.algorithm.info (new since 15.0.0.0059)
                // The value is stored first and then normalised, so setting "viproc" can cache
                // "motion" under the same firmware rule the getter uses.
                m_vcaAlgorithm = value;

                if (firmwarePropertyAlgorithmInfo != null)
                {
                    uint info = firmwarePropertyAlgorithmInfo.GetUInt32((ushort)m_id);

                    // in firmware versions between 15.0 less than 15.0.0.1536 "viproc" is valid
                    // for all devices, in other cases we need to check for device type 4th byte (0xFF00)
                    if ((info >> 8 & 0xFF) == 15 || RcppUtil.IsDeviceFirmwareVersion(m_device, ">=", 1536))
                    {
                        if (m_vcaAlgorithm == "viproc")
                        {
                            m_vcaAlgorithm = "motion";
                        }

                    }
                }

            }
        }

        /// <summary>
        /// Call this after the camera's VCA setup changes. Otherwise the old RCP+ replies and
        /// parsed profiles would be served again, because GetProfileConfig reads Vca before it goes
        /// to the device.
        /// </summary>
        public void VcaConfigReset()
        {
            // VCA configuration of a camera has changed, therefore we need to remove all
            // cached values in RCP which falls under "VCA configuration" category.

            // Remove RCP value cache of 3DOT status call
            this.Device.RcppDeviceClass.RcpPlusValues.Remove(RcppDevice.OpCodeConvert((Britetec.RcpPlus.OpCode)0x0A1B0C30));

            // Remove RCP value cache of VCA status call
            this.Device.RcppDeviceClass.RcpPlusValues.Remove(RcppDevice.OpCodeConvert((Britetec.RcpPlus.OpCode)0x08020C30));

            // And flush the current cache of the VCA
            this.Vca = new SortedDictionary<uint, VCAConfigProfile>();

            // Also flush the queue of scheduled VCAs
            VcaLoadQueue = null;

            // Remove rule engine
            m_ruleEngine = null;
        }

        public void ForceDefaultName()
        {
            // The flag must be set before the name is assigned, because the Name getter returns
            // m_name as is only while m_forcedName is true.
            this.m_forcedName = true;
            this.Name = FormatedCameraName();
        }


        #region Get/Set Functions
        public int ID
        {
            set { m_id = value; }
            get { return m_id; }
        }
        public string Name
        {
            set { m_name = value; }
            get
            {
                // A forced name takes priority over both the platform rules and the name the
                // device reports.
                if (m_forcedName) return m_name;

                if (m_device != null)
                {
                    // On these platforms m_name is returned even when it is empty. There is no
                    // fallback to "Camera n".
                    if ((m_device.Type != Enumerators.Devices.DeviceType.none && m_device.TypeInfo.Platform == DTPlatform.DivarAnalog) ||
                        m_device.TypeInfo.Platform == DTPlatform.DivarAN3k5k || m_device.TypeInfo.Platform == DTPlatform.DiBos ||
                        m_device.TypeInfo.Platform == DTPlatform.Onvif)
                    {
                        return m_name;
                    }

                    RcpPlusValue val = this.m_device.GetDeviceValue(0x0019);
                    if (val != null)
                    {
                        // The device value is used only if it holds an entry for this channel.
                        // Otherwise the default name is returned, and m_name is ignored whenever
                        // the device value exists.
                        if (val.IsNumDescrSet((ushort)m_id))
                        {
                            return val.GetString((ushort)m_id);
                        }
                        else
                        {
                            return FormatedCameraName();
                        }
                    }
                    if (m_name.Length > 0)
                    {
                        return m_name;
                    }
                    return FormatedCameraName();
                }

                return FormatedCameraName();
            }
        }

        private string FormatedCameraName()
        {
            // For example, id 3 gives "Camera 3". The outer Format gets no arguments, so a brace
            // in the text would make it throw.
            return String.Format(String.Format("Camera {0}", this.m_id));
        }

        public IDevice Device
        {
            get { return m_device; }
        }
        public bool Shutdown
        {
            set { m_shutdown = value; }
            get { return m_shutdown; }
        }

        public int IconID
        {
            get { return -1; }
        }

        public Url URL
        {
            get { return ((IDeviceBase)m_device).URL; }
        }
        public string TypeStringOEM
        {
            get { return ((IDeviceBase)m_device).TypeStringOEM; }
        }
        public string CTN
        {
            get { return this.m_device.CTN; }
            set { this.m_device.CTN = value; }
        }
        public string MacAddress
        {
            get { return this.m_device.MacAddress; }
            set { this.m_device.MacAddress = value; }
        }
        public string SWVersion
        {
            get { return ((IDeviceBase)m_device).SWVersion; }
            set { ((IDeviceBase)m_device).SWVersion = value; }
        }
        public string HWVersion
        {
            get { return ((IDeviceBase)m_device).HWVersion; }
        }
        public bool StatusAvailable
        {
            get { return ((IDeviceBase)m_device).StatusAvailable; }
        }

        public bool VirtualLine { get; set; }
        #endregion

        #region VCA
        public void LoadVCAConfig(uint profile, ValueOptions vo)
        {
            // general method to issue RCP+ requests for VCA profile.
            // ValueOptions object provides callback function and 
            // callback context.

            // Profile code in W1S is hex and is not converted. Since it is not sure
            // of the profile encoding is hex or deciman in all cases, problem would not
            // readily be identified. Perhaps it would be worth thinking about.
            ViprocTaggedConfig request = new ViprocTaggedConfig(profile);
            // A 4-byte zero placeholder for item 0x0802, which OnVcaConfigLoaded later reads back
            // from the reply.
            request.AddItem(0x0802, new byte[4]);

            // Send the request. For the response do the following. Check if there was an error.
            // If yes, pass error code, and also human readable description if possible. If there
            // was no error, pass all received data in byte array.
            RcpOutputStream outstream = new RcpOutputStream();
            outstream.write(request.GetByteArray(), 0, (int)request.Length());
            // The reply is handled on the RCP+ client's callback, not on the caller's thread. vo
            // comes back as obj, so passing null or anything other than ValueOptions drops the
            // reply without any callback.
            this.Device.RcppDeviceClass.Client.sendRequest((byte)0, (Britetec.RcpPlus.OpCode)(uint)0x0A420C30, (uint)0, (ushort)ID, outstream, delegate (
                object obj,
                Britetec.RcpPlus.RcpHeader hdr,
                Britetec.RcpPlus.RcpInputStream payload
                )
            {
                ValueOptions options = obj as ValueOptions;
                if (options == null)
                {
                    return;
                }

                // Data counts as success only if payload bytes are present and hdr.action is 1. In
                // every other case the first byte is passed as the error code, or 0x90 if the
                // payload is empty.
                if (payload.available() > 0 && hdr.action == 1)
                {
                    byte[] data = new byte[payload.available()];
                    payload.read(data, 0, payload.available());
                    options.SendResponse(data, null);
                }
                else
                {
                    int error_code = payload.available() > 0 ? payload.readOctet() : 0x90;
                    options.SendError(error_code, "");
                }
            }, vo);
        }

        Task<byte[]> LoadProfile(uint profile)
        {
            var tcs = new TaskCompletionSource<byte[]>();
            // Turns the callback into a Task. If the request never calls back, the task never
            // completes.
            LoadVCAConfig(profile, new ValueOptions((id, val, vo) =>
            {
                if (vo.Error)
                {
                    tcs.SetException(new Exception("Failed to load VCA profile"));
                    return;
                }
                tcs.SetResult((byte[])val);
            }, null));
            return tcs.Task;
        }

        public async Task<VCAConfigProfile> GetProfileConfig(uint profile)
        {
            // A profile already in Vca is returned without a request. A missing one is fetched and
            // then cached by OnVcaConfigLoaded. Because of ConfigureAwait(false), the code after
            // the await may run away from the UI thread.
            if (!Vca.TryGetValue(profile, out VCAConfigProfile prof))
            {
                var bytes = await LoadProfile(profile).ConfigureAwait(false);
                prof = OnVcaConfigLoaded(bytes);
            }
            return prof;
        }

        /// <summary>
        /// The dictionary key comes from the ConfigID in the reply, not from the requested profile
        /// number. Returns null when item 0x0802 is missing.
        /// </summary>
        private VCAConfigProfile OnVcaConfigLoaded(byte[] data)
        {
            ViprocTaggedConfig tagged_cfg = new ViprocTaggedConfig(data);
            if (tagged_cfg != null)
            {
                ViprocTaggedConfigItem tagged_cfg_item = tagged_cfg.GetItem(0x0802); // vca.profile.vx.data
                if (tagged_cfg_item != null)
                {
                    if (!this.Vca.ContainsKey(tagged_cfg.ConfigID))
                    {
                        this.Vca.Add(tagged_cfg.ConfigID, new VCAConfigProfile());
                    }

                    (this.Vca[tagged_cfg.ConfigID]).Load(tagged_cfg_item.Payload);
                

                    return this.Vca[tagged_cfg.ConfigID];
                }
            }
            return null;
        }

        /// <summary>
        /// Checks if the DP_BLOCK_CAMNAMEn_ID value has changed in a snapshot, and sends an event
        /// if necessary. This method should be called by the DeviceRcppSnapshot class after initializing
        /// the snapshot creation.
        /// </summary>
        /// <param name="rcppValue">DeviceBlocksValue whose DP_BLOCK_CAMNAMEn_ID value should be checked</param>
        public void CheckAndSendRcpNamePropertyChange(RcpPlusValue rcppValue)
        {
            // After shutdown the name is not updated and no event is raised.
            if (m_shutdown)
                return;

            string new_value = rcppValue.GetString((ushort)m_id);
            // Stores the name without setting m_forcedName, so the getter can still prefer the
            // device value over it.
            if (m_name != new_value)
            {
                m_name = new_value;
                SendPropertyChangedEvent(DBProperty.Name);
            }
        }

        /// <summary>
        /// Sends the specified PropertyChanged events.
        /// </summary>
        /// <param name="properties">The properties whose events should be sent.</param>
        public void SendPropertyChangedEvent(params DBProperty[] properties)
        {
            if (m_shutdown)
                return;

            // Raises one propertyChanged per property, then a single propertiesChanged with the
            // whole array.
            foreach (DBProperty Property in properties)
            {
                propertyChanged?.Invoke(this, Property);
            }

            propertiesChanged?.Invoke(this, properties);
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        #region IDevice

        public void SetUrl(IUrl url) { ((IDeviceBase)m_device).SetUrl(url); }

        public ushort GetVideoCoderId(int stream)
        {
            return m_device.GetVideoCoderId((ushort)ID, stream);
        }

        public bool ReadOnly => m_device.ReadOnly;

        public string GUID => m_device.GUID;

        public T GetDeviceValue<T>(ushort tagCode, ushort numDescr)
        {
            return m_device.GetDeviceValue<T>(tagCode, numDescr);
        }

        public string UuidHashBase => m_device.UuidHashBase;

        public Task<byte[]> GetSnapshot(int line, string size, CancellationToken cancellationToken)
        {
            return m_device.GetSnapshot(line, size, cancellationToken);
        }

        public Task<Image> GetDeviceImage(CancellationToken cancellationToken)
        {
            return m_device.GetDeviceImage(cancellationToken);
        }

        public Task<byte[]> DoRcppRequest(uint opcode, int numericDescriptor, Stream body, CancellationToken cancellationToken)
        {
            return m_device.DoRcppRequest(opcode, numericDescriptor, body, cancellationToken);
        }

        public Task<IDisposable> Stream(int line, Action<byte[]> receiveFrame, CancellationToken cancellationToken)
        {
            return m_device.Stream(line, receiveFrame, cancellationToken);
        }

        public Task<System.Net.WebSockets.WebSocket> GetRtspWebSocket(int line, CancellationToken cancellationToken)
        {
            return m_device.GetRtspWebSocket(line, cancellationToken);
        }

        public Task Connect()
        {
            return m_device.Connect();
        }

        #endregion
    }
}
