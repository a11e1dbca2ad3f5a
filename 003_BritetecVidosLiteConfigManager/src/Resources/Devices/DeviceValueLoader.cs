using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// Reads a batch of values ("rcpp:..." ids) from several devices and raises readDone once
    /// every reply is in; ok is false when any read failed. Values land in the devices' caches.
    /// </summary>
    public class DeviceValueLoader
    {
        public delegate void ReadDoneEvent(bool ok);
        public event ReadDoneEvent readDone;

        private readonly List<KeyValuePair<IDevice, string>> m_reads = new List<KeyValuePair<IDevice, string>>();
        private object m_batch;
        private int m_pending;
        private bool m_ok;

        public void Add(IDevice device, string id)
        {
            lock (m_reads)
            {
                m_reads.Add(new KeyValuePair<IDevice, string>(device, id));
            }
        }

        public void Clear()
        {
            lock (m_reads)
            {
                m_reads.Clear();
            }
        }

        /// <summary>Sends the reads added so far; with none, readDone is raised at once.</summary>
        public void Start()
        {
            List<KeyValuePair<IDevice, string>> reads;
            object batch = new object();
            lock (m_reads)
            {
                reads = new List<KeyValuePair<IDevice, string>>(m_reads);
                m_batch = batch;
                m_pending = reads.Count;
                m_ok = true;
            }
            if (reads.Count == 0)
            {
                readDone?.Invoke(true);
                return;
            }
            foreach (var read in reads)
            {
                read.Key.ReadDeviceValue(read.Value, new ValueOptions(OnValueRead, batch));
            }
        }

        private void OnValueRead(string id, object val, ValueOptions vo)
        {
            bool done;
            bool ok;
            lock (m_reads)
            {
                // Replies of an earlier batch do not count for the current one.
                if (vo.Tag != m_batch)
                    return;
                m_ok &= !vo.Error;
                done = --m_pending == 0;
                ok = m_ok;
            }
            if (done)
                readDone?.Invoke(ok);
        }
    }
}
