using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections;

using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    /// <summary>
    /// Reads and creates the configuration seal of one device; Status starts as Reading until a
    /// read or write completes.
    /// </summary>
    public class SoftwareSeal
    {
        /// <summary>
        /// Carries per-request state through the ValueOptions tag so each response callback knows
        /// its phase and whom to signal.
        /// </summary>
        private class TagInfo
        {
            public CancellationToken CT;
            public SemaphoreSlim Semaphore;
            /// <summary>
            /// True for the first write of a seal cycle; the response handler clears it and issues
            /// the second write.
            /// </summary>
            public bool Deactivating;
            public TagInfo(bool deactivating, SemaphoreSlim s, CancellationToken ct)
            {
                Deactivating = deactivating;
                Semaphore = s;
                CT = ct;
            }
        }

        /// <summary>
        /// Outcome when calling: cfg/main SealingEnable
        /// </summary>
        public enum SealStatus
        {
            Disabled = 0,
            None = Disabled,
            Enabled = 1,
            Broken = 2,
            Unknown = 0xfc,
            Error = 0xfd,
            Reading = 0xfe,
            Writing = 0xff,
        }
        /// <summary>
        /// Status and SealData are set from device callbacks, not on the caller's thread.
        /// </summary>
        private SealStatus m_sealStatus = SealStatus.Reading;
        public SealStatus Status
        {
            get { return m_sealStatus; }
        }

        private ConfConfigSealingStatus m_sealData = null;
        public ConfConfigSealingStatus SealData
        {
            get { return m_sealData; }
        }

        private RcppDevice m_device;

        private OpCode OpEnabled = (OpCode)(0x0C8A0130);
        private OpCode OpStatus = (OpCode)(0x0C8C0C30);

        /// <summary>
        /// Initialize the class
        /// </summary>
        /// <param name="device"></param>
        public SoftwareSeal(RcppDevice device)
        {
            m_device = device;
        }

        #region Trans
        private static string tr(string text)
        {
            return Translator.Translate("SoftwareSeal", text);
        }

        private static Dictionary<SealStatus, string> m_enumStrings
            = new Dictionary<SealStatus, string>()
            {
                { SealStatus.Unknown, tr("Unknown") },
                { SealStatus.Broken, tr("Broken") },
                { SealStatus.Disabled, tr("Disabled") },
                { SealStatus.Enabled, tr("Valid") },
                { SealStatus.Error, tr("Error while reading") },
                { SealStatus.Reading, tr("Loading...")},
                { SealStatus.Writing, tr("Creating...")},
            };
        #endregion

        public static string GetSealStatus(uint val)
        {
            // Enum.ToObject accepts values with no named member, so any byte maps to a SealStatus
            // and the lookup below falls back to the Unknown text.
            SealStatus s = (SealStatus)Enum.ToObject(typeof(SealStatus), val);
            string str = String.Empty;
            if (!m_enumStrings.TryGetValue(s, out str))
                str = m_enumStrings[SealStatus.Unknown];
            return str;
        }

        /// <summary>
        /// Update the software seal status
        /// </summary>
        /// <returns></returns>
        public async Task SealSoftware(CancellationToken ct)
        {
            m_sealData = null;
            m_sealStatus = SealStatus.Writing;

            // Starts with no free slot and a maximum of one, so the await only completes once a
            // response releases it.
            SemaphoreSlim sem = new SemaphoreSlim(0, 1);

            // First of two writes: value 0 here, then value 1 from OnSealResponse, followed by a
            // status read.
            m_device.WriteDeviceValue(
                (OpCode)(0x0C8A0131),
                0,
                0,
                new ValueOptions(
                    OnSealResponse, new TagInfo(true, sem, ct)));
            // Cancelling ct only ends this wait; the device writes and callbacks already issued
            // keep running.
            await sem.WaitAsync(ct);
        }

        private void OnSealResponse(string id, object val, ValueOptions vo)
        {
            TagInfo tag = vo.Tag as TagInfo;
            if (vo.Error)
            {
                m_sealStatus = SealStatus.Error;
                // Release only when the count is zero; a second release would exceed the maximum
                // of one and throw.
                if (tag.Semaphore.CurrentCount == 0)
                    tag.Semaphore.Release();
                return;
            }

            // Handle reset
            if (tag.Deactivating)
            {
                // Cleared before the second write so its response falls into the status-read
                // branch instead of writing again.
                tag.Deactivating = false;
                m_device.WriteDeviceValue(
                    (OpCode)(0x0C8A0131),
                    0,
                    1,
                    new ValueOptions(
                        OnSealResponse, tag));
            }
            else
            {
                // Not awaited; the shared semaphore is released by the read callback, which is
                // what the waiting SealSoftware call observes.
                Task t = GetSealStatus(tag.CT, tag.Semaphore);
            }
        }
        /// <summary>
        /// Get the current sealed status
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        public async Task GetSealStatus(CancellationToken ct)
        {
            // A fresh semaphore, so this call waits only for its own read to finish.
            await GetSealStatus(ct, new SemaphoreSlim(0, 1));
        }

        private async Task GetSealStatus(CancellationToken ct, SemaphoreSlim semaphore)
        {
            Hashtable values = new Hashtable();
            values.Add(RcpPlusValue.GetRcppTagCode(OpEnabled), new ForwarderValue(OpEnabled, 0, 1, 5000));
            values.Add(RcpPlusValue.GetRcppTagCode(OpStatus), new ForwarderValue(OpStatus, 0, 1, 5000));

            // The callback updates the fields first and then releases, so a waiter sees the new
            // Status and SealData.
            ValueForwarderLoadTask task = new ValueForwarderLoadTask(m_device, values, (d, a) =>
            {
                ValueForwarderDoneRead(d, a);
                if (semaphore.CurrentCount == 0)
                    semaphore.Release();
            });

            try
            {
                // Cancellation throws here and is swallowed, so the caller returns normally with
                // whatever status has been read so far.
                await semaphore.WaitAsync(ct);
            }
            catch (Exception)
            {}
        }

        private void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
        {
            // Any receive error in either value marks the whole read as Error and leaves SealData
            // unchanged.
            bool receiveError = (from a in args.Values
                                 where a.Value.RcpPlusValueStatus.ReceiveError > 0
                                 select a).Any();
            if (receiveError)
            {
                m_sealStatus = SealStatus.Error;
                return;
            }

            foreach (var a in args.Values)
            {
                // Uses the first descriptor number of the answered value, or 0 if it has none.
                ushort num = (ushort)a.Value.NumDesciptors.FirstOrDefault();
                if (a.Value.OpCode == OpEnabled)
                    m_sealStatus = (SealStatus)m_device.GetDeviceValue(OpEnabled).GetByte(num);

                if (a.Value.OpCode == OpStatus)
                    m_sealData = new ConfConfigSealingStatus(m_device.GetDeviceValue(OpStatus).GetByteArray(num));
            }
        }
    }
}
