/*
 * Wraps an alarm payload in a BitArray so that single flags can be read and set by bit index and
 * then returned as bytes. SetDefault forces fixed bits on and off.
 */
using System;
using System.Collections;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ViprocAlarm
    {
        #region Payload
        /// <summary>
        /// BitArray(byte[]) puts bit 0 of byte 0 at index 0, so the alarm properties address bits
        /// 0, 3, 4, 5 and 6 of the first byte.
        /// </summary>
        private BitArray m_payload;

        public byte[] Payload
        {
            get
            {
                if (m_payload.Length == 0)
                    return null;

                // The bit count is a multiple of eight because the array was built from bytes, so
                // dividing by eight restores the byte count.
                byte[] pl = new byte[m_payload.Length / 8];
                m_payload.CopyTo(pl, 0);
                return pl;
            }
        }
        #endregion

        #region Alarms
        public bool GlobalChange
        {
            get { return m_payload.Get(6); }
            set { m_payload.Set(6, value); }
        }

        // too bright . light sw to ...
        public bool SignalTooBright
        {
            get { return m_payload.Get(5); }
            set { m_payload.Set(5, value); }
        }

        // too dark . IR sw to ...
        public bool SignalTooDark
        {
            get { return m_payload.Get(4); }
            set { m_payload.Set(4, value); }
        }

        // too noisy. noise reduction sw to ...
        public bool SignalTooNoisy
        {
            get { return m_payload.Get(3); }
            set { m_payload.Set(3, value); }
        }

        public bool ReferenceImageCheck
        {
            get { return m_payload.Get(0); }
            set { m_payload.Set(0, value); }
        }
        #endregion
        
        public ViprocAlarm(byte[] payload)
        {
            // A null payload makes the BitArray constructor throw.
            m_payload = new BitArray(payload);
        }

        public void SetDefault()
        {
            // Or with 130 sets bits 1 and 7 of the first byte, and the And mask then clears the
            // whole second byte. Both masks are four bytes long, and BitArray.Or and And throw
            // unless the payload is also exactly four bytes.
            BitArray Or = new BitArray(new byte[] {  130,   0,      0,      0 });

            BitArray And = new BitArray(new byte[] {  255,   0,      255,    255 });

            m_payload.Or(Or);
            m_payload.And(And);
        }
    }
}
