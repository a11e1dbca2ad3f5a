using System;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// A capability bit field that a BiCom frontend sends as one big-endian number. It is kept
    /// least significant byte first, so byte 0 holds bits 0 to 7.
    /// </summary>
    public class BiComCapabilitiesBase
    {
        protected byte[] m_rawValue;

        public byte[] RawValue
        {
            get { return m_rawValue; }
        }

        public virtual void Set(byte[] arr)
        {
            m_rawValue = FixByteOrder(arr);
        }

        protected static byte[] FixByteOrder(byte[] arr)
        {
            return arr == null ? null : Enumerable.Reverse(arr).ToArray();
        }

        /// <summary>The 4-bit field at the given shift (0 or 4) of byte index; 0 when the field was not sent.</summary>
        protected byte GetByte(int index, int shift)
        {
            if (m_rawValue == null || index >= m_rawValue.Length)
            {
                return 0;
            }
            return (byte)((m_rawValue[index] >> shift) & 0x0F);
        }

        protected bool GetBit(int bit)
        {
            if (m_rawValue == null || bit / 8 >= m_rawValue.Length)
            {
                return false;
            }
            return (m_rawValue[bit / 8] & (1 << (bit % 8))) != 0;
        }
    }

    /// <summary>
    /// The image pipe features of one camera (BiCom "bicom:0004052001a"): one bit per feature, in
    /// the order of the properties below, bit 0 first. The pages ask for them by property name.
    /// </summary>
    public class ImagePipeFeatures : BiComCapabilitiesBase, IReflectionAware
    {
        public bool DayNightSwitch { get { return GetBit(0); } }
        public bool IRIlluminatorPresent { get { return GetBit(1); } }
        public bool WDR { get { return GetBit(2); } }
        public bool ExtremeHDR { get { return GetBit(3); } }
        public bool IntelligentAE { get { return GetBit(4); } }
        public bool IntelligentDefogExtreme { get { return GetBit(5); } }
        public bool MotorizedBackFocus { get { return GetBit(6); } }
        public bool UserModes { get { return GetBit(7); } }
        public bool BasicATWMode { get { return GetBit(8); } }
        public bool SonSoxATWMode { get { return GetBit(9); } }
        public bool IntelligentATWMode { get { return GetBit(10); } }
        public bool CustomizedExposureControl { get { return GetBit(11); } }
    }
}
