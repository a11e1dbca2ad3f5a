/*
 * Downloads one camera's VCA configuration for its locked profile by issuing two reads, one per
 * configuration part, and merging both answers into one buffer passed to a callback. Download
 * decides by the camera's profile lock. With a settled lock it reads at once; otherwise it queues
 * the callback, taking a lock first when an owner is given. OnProfileLockChanged, subscribed in
 * the constructor and removed in Dispose, replays queued callbacks through Download once the lock
 * is held. Cancel instead answers each queued callback with no data.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    /// <summary>
    /// The VcaConfigDownloader is used to download vca configuration from viproc camera. 
    /// The configuration contains vca envirnment and autotrack mask(opCode is 0x08020C30) as well as vca operator parameters (opCode is 0x0A1B0C30) for Vca Rule operator and "human in zone " operator.
    /// </summary>
    public class VCAConfigDownloader : IDisposable
    {
        /// <summary>
        /// Read timeout used for PTZ devices in place of the default.
        /// </summary>
        internal  const int ExtendedTimeout = 30000;
        private ISynchronizeInvoke m_sync = null;
        private Britetec.VidosLite.ConfigManager.Resources.Devices.Camera m_camera = null;

        /// <summary>
        /// A queued Download request: the callback to answer and the lock owner to pass again when
        /// it is replayed.
        /// </summary>
        private class CallbackData
        {
            internal Action<uint, byte[]> Callback;
            internal Object Owner;
        }
        /// <summary>
        /// Requests waiting for a profile lock; emptied by OnProfileLockChanged or Cancel.
        /// </summary>
        private ConcurrentQueue<CallbackData> m_doneCallbacks = new ConcurrentQueue<CallbackData>();
        int instance = new Random().Next();
        /// <summary>
        /// Creates a new instance of producer configuration downloader.
        /// </summary>
        /// <param name="sync">Synchronization object</param>
        /// <param name="cam">camera where configuration should be downloaded from.</param>
        public VCAConfigDownloader(ISynchronizeInvoke sync, Camera cam)
        {
            m_camera = cam;
            m_sync = sync;
            LockManager.lockChanged += OnProfileLockChanged;
        }

        /// <summary>
        /// Holds both parts of one download; its two reads share it, each filling one field.
        /// </summary>
        private class VcaData
        {
            public VcaConfiguration VcdOperatorParams;
            public VcaConfiguration ViprocCustomParams;
        }
        private class VcaDataValueOptions {
            public VcaData VCAData;
            public OpCode OpCode;
            public VcaDataValueOptions(VcaData data,OpCode opCode) {
                this.VCAData = data;
                this.OpCode = opCode;
            }
        }
        /// <summary>
        /// Reads one part through opcode 0x0A420C30, choosing the part by an item in the request.
        /// The handler stores the part; once both fields are filled it merges custom params then
        /// operator params, takes the id from the custom params, and posts onDone through m_sync. A
        /// missing tag or a read error calls onDone(0, null) directly.
        /// </summary>
        private void ReadVCAValue(OpCode code,VcaData data,Action<uint,byte[]> onDone)
        {
            if(m_camera == null)
            {
                onDone.Invoke(0, null);
                return;
            }
            ValueOptions opt = new ValueOptions((id, val, v) =>
            {
                var tag = (VcaDataValueOptions)v.Tag;
                if (tag == null || v.Error)
                {
                    onDone.Invoke(0, null);
                    return;
                }
                OnValueResponse(tag, val);
                if (tag.VCAData.ViprocCustomParams != null && tag.VCAData.VcdOperatorParams != null)
                {
                    var conf = new VcaConfiguration(tag.VCAData.ViprocCustomParams.Id);
                    conf.AddContainer(tag.VCAData.ViprocCustomParams);
                    conf.AddContainer(tag.VCAData.VcdOperatorParams);
                    m_sync.BeginInvoke(onDone, new object[] { data.ViprocCustomParams.Id, conf.Buffer });
                }
            }, new VcaDataValueOptions(data,code));
            if (m_camera.Device.IsPTZCamera) {
                opt.ReadTimeout = ExtendedTimeout;
            }
            // The request names the target profile and carries one item keyed by the upper 16 bits
            // of the opcode, e.g. 0x0A1B for 0x0A1B0C30, with 4 zero bytes.
            var payload = new ViprocTaggedConfig((uint)m_camera.Lock.TargetProfile);
            payload.AddItem((ushort)((uint)code >> 16), new byte[4]);
            
            m_camera.Device.ReadDeviceValue((OpCode)0x0A420C30,(ushort)m_camera.ID,payload.GetByteArray(),RcppDataType.POctet,opt);
        }
        /// <summary>
        /// Downloads profile configuration that is currently locked on device. If there are no locked profiales if last profile on device should be locked.
        /// </summary>
        /// <param name="onDone">action to call then download was done</param>
        public void Download(Action<uint, byte[]> onDone, object lockOwner = null)
        {
            if (m_camera == null)
            {
                onDone.Invoke(0, null);
                return;
            }
            // Reads only when no lock change is pending and the current profile is in 0..239. Both
            // reads share one VcaData, so whichever answers second triggers the merge.
            if(!m_camera.Lock.Pending && m_camera.Lock.CurrentProfile >= 0 && m_camera.Lock.CurrentProfile < 240)
            {
                var vca = new VcaData();
                ReadVCAValue((OpCode)0x0A1B0C30, vca, onDone);
                ReadVCAValue((OpCode)0x08020C30,vca,onDone);
               
            }
            else if(m_camera.Lock.Pending)
            {
                m_doneCallbacks.Enqueue(new CallbackData() { Callback = onDone, Owner = lockOwner });
            }
            else
            {
                // Without an owner or a device class no lock is taken, and the caller gets id 0
                // with an empty array rather than null.
                if (lockOwner == null || m_camera.Device.RcppDeviceClass == null)
                {
                    onDone?.Invoke((uint)0, new byte[0]);
                    return;
                }
                Action<uint, byte[]> action = onDone;
                bool triggered = false;
                LockManager.LockBasedOnVcaMode(lockOwner, new List<ISubDevice>() { m_camera });
                // The triggered flag lets the wrapper act only on its first call: it releases the
                // lock and forwards to onDone only when data is non-null. A Cancel therefore
                // unlocks without answering the caller.
                action = (p, data) => {
                    if (triggered) return;
                    triggered = true;
                    LockManager.UnLock(lockOwner);
                    if(data != null)
                        onDone((uint)p, data); ;
                };
                var item = new CallbackData() { Callback = action, Owner = lockOwner };
                m_doneCallbacks.Enqueue(item);
            }
        }

        private void OnProfileLockChanged(ProfileLock plock,LockState state)
        {
            if (plock.Camera == m_camera)
            {
                // Each queued item goes back through Download, which now finds a valid current
                // profile.
                if(state == LockState.LockedByMe && m_camera.Lock.CurrentProfile >= 0 && m_camera.Lock.CurrentProfile < 240)
                {
                    while (m_doneCallbacks.TryDequeue(out var item))
                        Download(item.Callback, item.Owner);
                }
            }
        }
        /// <summary>
        /// Cancels download and releases all waiting clients.
        /// </summary>
        public void Cancel()
        {
            // Wrapped callbacks also release their lock here.
            while (m_doneCallbacks.TryDequeue(out var item))
                item.Callback((uint)0, null);
        }

        private void OnValueResponse(VcaDataValueOptions tag,object val)
        {
            // A response that is not a byte array parses as an empty config; if the item is
            // absent, the part is built from a null payload.
            byte[] config = new byte[0];
            byte[] data = null;
            if(val != null && val is byte[])
            {
                config = (byte[])val;
            }
            var taggedConfig = new ViprocTaggedConfig(config);
            var configuration = taggedConfig.GetItem((ushort)((uint)tag.OpCode >> 16));
            if (configuration != null)
                data = configuration.Payload;
            // Opcodes other than the two parts are ignored.
            switch(tag.OpCode)
            {
                case (OpCode)0x08020C30:
                    tag.VCAData.ViprocCustomParams = new VcaConfiguration(data);
                    break;
                case (OpCode)0x0A1B0C30:
                    tag.VCAData.VcdOperatorParams = new VcaConfiguration(data);
                    break;
            }
        }
        public void Dispose()
        {
            // Stops lock changes from replaying queued callbacks.
            LockManager.lockChanged -= OnProfileLockChanged;
        }
    }
}
